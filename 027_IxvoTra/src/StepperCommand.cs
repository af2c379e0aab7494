/*
 * Pairs a micro-step count with a stepper direction; ToString gives "[200 Clockwise]" for 200
 * steps clockwise.
 */
namespace IxvoTra
{
    public class StepperCommand
    {
        public int MicroSteps;
        public StepperMotor.Directions Direction;

        public StepperCommand(int microSteps, StepperMotor.Directions direction)
        {
          MicroSteps = microSteps;
          Direction = direction;

        }
        public override string ToString()
        {
            return "[" + MicroSteps.ToString() + " " + Direction.ToString() + "]";
        }
    }
}
