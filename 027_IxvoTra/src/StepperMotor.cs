/*
 * Tracks a stepper motor's position in micro steps, both as a signed running count and as a
 * position within one revolution. It also converts angles and counts into micro steps, turns and
 * millimetres. Each constructor stores the motor geometry and then calls Init, which zeroes the
 * counters and derives micro steps per revolution and the angle of one micro step. Apart from
 * ResetToZero, which reruns Init, only Step changes the counters, through SetCurrentMicroPosition.
 * GetMicroStepsTurnTo only computes a signed distance. The command delegates are held for callers
 * to set and read, and a stopwatch adds up the time spent with Sleeping false.
 */
using System;
using System.Text;
using System.IO.Ports;
using ElbeRen;
namespace IxvoTra
{
    //----------------------
    // Class StepperMotor
    //----------------------
    public class StepperMotor
    {
        #region Private Members

        public enum StepperSpeeds
        {
            VerySlow = 0,
            Slow = 1,
            Fast = 2,
            VeryFast = 3
        }

        public enum Directions
        {
            Clockwise = 0,
            CounterClockwise = 1
        };
        #region delegates

        public delegate void GoDelegate(Directions aDirection, int aNumMicroSteps);
        public delegate void SleepAfterGoDelegate(bool aValue);
        public delegate void SetStepperDelayDelegate(int aDelayUs);

        #endregion delegates
        private readonly string name = "Stepper Motor";
        private readonly int stepsPerRev = 200;
        private Directions currentDirection;
        private int microStepsPerRev = 200;
        private readonly int microSteppingFactor = 16;
        private float degreePerMicroStep;
        /// <summary>
        /// Stays NaN unless the four-argument constructor sets it; while NaN, every millimetre
        /// value is NaN and ToString leaves the mm position out.
        /// </summary>
        private readonly Double stepsPerMmFactor = Double.NaN;
        private int currentMicroPosition;
        /// <summary>
        /// Signed micro steps moved since the last Init; counter-clockwise steps lower it, so it
        /// can go negative, while currentMicroPosition is kept within one revolution.
        /// </summary>
        private long currentAbsoluteMicroPosition;
        private long currentTotalRev;
        /// <summary>
        /// -1 until a caller sets StepDelayUs; this class only stores it and prints it in ToString.
        /// </summary>
        private int stepDelayUs = -1;

        private SetStepperDelayDelegate setStepperDelay;
        private GoDelegate goCommand;
        private GoDelegate goHomeCommand;
        private SleepAfterGoDelegate sleepAfterGo;
        private SleepAfterGoDelegate sleepStepperDriver;

        public bool SleepAfterGo = true;
        #endregion Private Members

        #region "Constructors"

        public StepperMotor(int stepsPerRev, int microSteppingFactor, double aStepsPerMmFactor, string aName)
        {
            this.stepsPerRev = stepsPerRev;
            this.microSteppingFactor = microSteppingFactor;
            this.stepsPerMmFactor = aStepsPerMmFactor;
            this.name = aName;
            Init();
        }
        public StepperMotor(int stepsPerRev, int microSteppingFactor, string aName)
        {
            this.stepsPerRev = stepsPerRev;
            this.microSteppingFactor = microSteppingFactor;
            this.name = aName;
            Init();
        }
        /// <summary>
        /// microSteppingFactor keeps its initializer of 16 and stepsPerMmFactor stays NaN, so 200
        /// steps per rev gives 3200 micro steps per rev.
        /// </summary>
        public StepperMotor(int stepsPerRev, string aName)
        {
            this.stepsPerRev = stepsPerRev;
            this.name = aName;
            Init();
        }
        /// <summary>
        /// Must run after the geometry fields are set. Micro steps per revolution is factor times
        /// steps, e.g. 16 * 200 = 3200, and one micro step is 360 / 3200 = 0.1125 degrees. The
        /// float cast makes the division floating point; integer division would give 0.
        /// </summary>
        private void Init()
        {
            currentAbsoluteMicroPosition = 0;
            currentMicroPosition = 0;
            currentTotalRev = 0;
            microStepsPerRev = microSteppingFactor * stepsPerRev;
            degreePerMicroStep = (float)360 / microStepsPerRev;
        }

        #endregion "Constructors"

        #region Public Properties

        public SetStepperDelayDelegate SetStepperDelay
        {
            get { return setStepperDelay; }
            set { this.setStepperDelay = value; }
        }

        public GoDelegate GoCommand
        {
            get { return goCommand; }
            set { this.goCommand = value; }
        }

        public GoDelegate GoHomeCommand
        {
            get { return goHomeCommand; }
            set { this.goHomeCommand = value; }
        }

        public SleepAfterGoDelegate SleepAfterGoDel
        {
            get { return sleepAfterGo; }
            set { sleepAfterGo = value; }
        }

        public SleepAfterGoDelegate SleepStepperDriver
        {
            get { return sleepStepperDriver; }
            set { sleepStepperDriver = value; }
        }

        public Directions CurrentDirection
        {
            get { return currentDirection; }
            set { this.currentDirection = value; }
        }
        public int MicroSteppingFactor
        {
            get { return microSteppingFactor; }
        }
        public int CurrentMicroPosition
        {
            get { return currentMicroPosition; }
        }
        public long CurrentTotalRev
        {
            get { return currentTotalRev; }
        }
        public int MicroStepsPerRev
        {
            get { return microStepsPerRev; }
        }
        public long CurrentAbsoluteMicroPosition
        {
            get { return currentAbsoluteMicroPosition; }
        }
        public double CurrentAbsolutePositionMm
        {
            get 
            { 
                return MicroStepsToDistanceMm(currentAbsoluteMicroPosition); 
            }
        }
        public int StepDelayUs
        {
            get { return stepDelayUs; }
            set { stepDelayUs = value; }
        }
        /// <summary>
        /// Moves only the internal counters by one micro step, +1 for Clockwise and -1 for
        /// CounterClockwise; nothing in this method drives the motor.
        /// </summary>
        public void Step()
        {
            int aSteps = GetRelativeSteps(1, currentDirection);
            SetCurrentMicroPosition(aSteps);
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Starts true with the stopwatch not running, so AwakeTimeSpan stays zero until Sleeping
        /// is first set to false.
        /// </summary>
        bool _Sleeping = true;
        public bool Sleeping
        {
            get { return _Sleeping; }
            // Sleeping stops the stopwatch without resetting it, so AwakeTimeSpan sums every awake
            // period until ResetAwakeTimer.
            set
            {
                _Sleeping = value;
                if (Sleeping)
                {
                    AwakeTimer.Stop();
                }
                else
                {
                    AwakeTimer.Start();
                }
            }
        }

        System.Diagnostics.Stopwatch AwakeTimer = new System.Diagnostics.Stopwatch();
        public TimeSpan AwakeTimeSpan
        {
            get
            {
                return AwakeTimer.Elapsed;
            }
        }

        /// <summary>
        /// Clears the summed time; if the motor is awake, counting restarts at once, so the
        /// stopwatch keeps matching Sleeping.
        /// </summary>
        public void ResetAwakeTimer()
        {
            AwakeTimer.Stop();
            AwakeTimer.Reset();
            if (!Sleeping)
            {
                AwakeTimer.Start();
            }
        }

        #endregion "Public Properties"

        #region "Public Functions"

        #region "Movement"

        public static int GetRelativeSteps(int someSteps, Directions aDirection)
        {
            int res = someSteps;
            if (aDirection == Directions.CounterClockwise)
            {
                res = -res;
            }
            return res;
        }

        /// <summary>
        /// Returns the signed micro steps needed to reach a position within the revolution while
        /// turning only one way, wrapping through zero when needed. With 3200 per rev, 3000 to 100
        /// Clockwise is (3200 - 3000) + 100 = 300. 100 to 3000 CounterClockwise is 100 + (3200 -
        /// 3000) = 300, returned as -300. Equal positions return 0 and raise an error message; the
        /// position itself is not changed.
        /// </summary>
        public int GetMicroStepsTurnTo(int targetMicroPosition, Directions aDirection)
        {
            int res = 0;
            if (targetMicroPosition == currentMicroPosition)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.ERROR, "GetMicroStepsTurnTo: targetMicroPosition == currentMicroPosition: " + targetMicroPosition.ToString());
            }
            else if (aDirection == Directions.Clockwise)
            {
                // If our target position is smaller than where we currently are then we need to drive 
                // to full completion of the motor rotation
                if (targetMicroPosition < currentMicroPosition)
                {
                    res = (microStepsPerRev - currentMicroPosition) + targetMicroPosition;
                }
                else
                {
                    res = targetMicroPosition - currentMicroPosition;
                }
            }
            else if (aDirection == Directions.CounterClockwise)
            {
                // There are 2 cases when we are turning counter clockwise and that we might need to drive the
                // fully motor rotation to reach our target position.
                if (targetMicroPosition > currentMicroPosition)
                {
                    res = currentMicroPosition + (microStepsPerRev - targetMicroPosition);
                }
                else
                {
                    res = currentMicroPosition - targetMicroPosition;
                }
                // negative because counter clockwise
                res *= -1;

            }
            return res;
        }
        public void ResetToZero()
        {
            Init();
        }

        #endregion "Movement"

        #endregion "Public Functions"

        #region Private Functions
        private void SetCurrentMicroPosition(int deltaSteps)
        {
            currentAbsoluteMicroPosition += deltaSteps;
            // Integer division truncates toward zero, so -1 micro steps gives 0 revolutions and
            // -3201 gives -1.
            currentTotalRev = currentAbsoluteMicroPosition / microStepsPerRev;
            // The C# remainder keeps the dividend's sign, e.g. -1 % 3200 = -1. A negative
            // remainder is moved up one revolution to 3199, so for a positive microStepsPerRev the
            // position lies in 0..microStepsPerRev-1.
            int modulo = (int)(currentAbsoluteMicroPosition % microStepsPerRev);
            if (modulo < 0)
            {
                currentMicroPosition = microStepsPerRev + modulo;
            }
            else
            {
                currentMicroPosition = modulo;
            }
        }

        /// <summary>
        /// Rounds to the nearest micro step. At 0.1125 degrees each, 90 degrees gives 800 and 0.1
        /// degree gives 0.888..., which rounds to 1; negative angles give negative counts.
        /// </summary>
        public int DegreeToMicroSteps(float anAngle)
        {
            return (int)Math.Round(anAngle / degreePerMicroStep);
        }

        /// <summary>
        /// Divides by the steps-per-mm factor, e.g. 6400 micro steps with a factor of 3200 give 2
        /// mm.
        /// </summary>
        private double MicroStepsToDistanceMm(long aMicroSteps)
        {
            if (Double.IsNaN(stepsPerMmFactor)) return Double.NaN;
            return (aMicroSteps / stepsPerMmFactor);
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            res.AppendFormat("{0} steps per rev {1} micro steps per rev {2} microstep factor {3} current microstep position {4} stepDelay {5} [us]",
                name, stepsPerRev, microStepsPerRev, microSteppingFactor,
                currentMicroPosition, stepDelayUs);

            string all = res.ToString();
            if (!Double.IsNaN(stepsPerMmFactor))
            {
                // This mm figure comes from the position within the revolution, not from the
                // absolute count that CurrentAbsolutePositionMm uses.
                all = all + " currentPos " + this.MicroStepsToDistanceMm(currentMicroPosition).ToString("F4") + "mm";
            }
            return all;
        }
        #endregion Private Functions

    }
}
