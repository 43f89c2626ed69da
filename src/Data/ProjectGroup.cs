using System.Collections;


namespace MeltaZa.Data
{
    /// <summary>
    /// Base hook for grouping tasks. It only records whether grouping is applied and returns the
    /// task list unchanged.
    /// </summary>
    public class ProjectGroup
    {
        public bool Applied {
            get {
                return _Applied;
            }
        }

        private bool _Applied = false;

        public virtual void Apply() {
            _Applied = true;
        }

        public virtual void ClearApply() {
            _Applied = false;
        }

        public virtual ArrayList GroupBy(ArrayList Tasks) {
            return Tasks;
        }
    }


    public class DefaultGroup : ProjectGroup{

        protected string Field;

        /// <summary>
        /// Stores the field and marks the group applied. GroupBy does not use the field.
        /// </summary>
        public void Apply(string field) {
            Field = field;

            base.Apply();
        }

        public override ArrayList GroupBy(ArrayList Tasks) {
            return Tasks;
        }
    }
}
