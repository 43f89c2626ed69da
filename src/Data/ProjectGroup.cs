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
        /// Stores the field and marks the group applied.
        /// </summary>
        public void Apply(string field) {
            Field = field;

            base.Apply();
        }

        /// <summary>
        /// Gathers the tasks that share the field's value. Groups follow the order in which their
        /// values first appear, and each keeps its tasks' order; a missing value groups as "".
        /// </summary>
        public override ArrayList GroupBy(ArrayList Tasks) {
            // Until Apply, or after ClearApply, the list is left as it is.
            if (!Applied) return base.GroupBy(Tasks);
            ArrayList groups = new ArrayList();
            Hashtable groupMap = new Hashtable();
            foreach (Hashtable task in Tasks) {
                object value = task[Field] == null ? "" : task[Field];
                ArrayList group = groupMap[value] as ArrayList;
                if (group == null) {
                    group = new ArrayList();
                    groupMap[value] = group;
                    groups.Add(group);
                }
                group.Add(task);
            }

            ArrayList grouped = new ArrayList();
            foreach (ArrayList group in groups) {
                grouped.AddRange(group);
            }
            return grouped;
        }
    }
}
