/*
 * A validatable count of one particle type in one sample. It raises its own PropertyChanged
 * events, and after each one it asks the WPF command manager to re-evaluate commands, so command
 * states refresh when a count changes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SampleParticleTypeCount : BaseValidate, INotifyPropertyChanged
    {
        private double _ParticleCount;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised and the command requery is skipped as well.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                RequerySuggested();
            }
        }

        // Kept apart so a count can change (e.g. under test) where the WPF command manager cannot
        // be loaded.
        private static Action RequerySuggested = () => CommandManager.InvalidateRequerySuggested();

        protected void RaisePropertyChanged<P>(Expression<Func<P>> propertyExpression)
        {
            // Resolves an expression such as () => ParticleCount to the string "ParticleCount"
            // through BaseValidate.
            RaisePropertyChanged(BaseValidate.GetPropertyName(propertyExpression));
        }

        public int SampleParticleTypeCountID { get; set; }

        public int SampleID { get; set; }

        public int ParticleTypeID { get; set; }

        public double ParticleCount
        {
            get
            {
                return _ParticleCount;
            }
            set
            {
                // The comparison is boxed, so setting the same count again, even NaN, raises
                // nothing.
                if (!Equals(value, ParticleCount))
                {
                    _ParticleCount = value;
                    RaisePropertyChanged(() => ParticleCount);
                }
            }
        }

        public bool Active { get; set; }
    }
}
