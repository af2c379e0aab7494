/*
 * Holds the conflict state of one object: a rival value, a flag set by AddConflict and cleared by
 * RemoveConflict, and an optional resolution action taking two objects. The parameterless
 * constructor starts without conflict, while the other starts in conflict with the given rival.
 */
using System;

namespace FecpakG2DataSync.Validation
{
    public class Conflictable<TObject>
    {
        public TObject ConflictRival;
        public Action<TObject, TObject> ResolutionAction;
        public bool HasConflict;

        public void AddConflict(TObject rival)
        {
            this.ConflictRival = rival;
            this.HasConflict = true;
        }

        public Conflictable(TObject conflict)
        {
            AddConflict(conflict);
        }

        public Conflictable()
        {
            RemoveConflict();
        }

        public void AddResolutionAction(Action<TObject, TObject> action)
        {
            this.ResolutionAction = action;
        }

        public void RemoveConflict()
        {
            this.ConflictRival = default(TObject);
            this.HasConflict = false;
        }
    }
}
