/*
 * Holds named filter, order and group settings read from a JSON file, and sorts task lists in
 * place by one field. ProjectConfig keeps the decoded file and hands out each named setting as a
 * hashtable. DefaultSortOrder takes its field and direction through Apply, and its Sort leaves the
 * list alone until then; field values are compared through Utils.Comparer.CompareTo.
 */
namespace MeltaZa.Data
{
    using System;
    using System.Collections;
    
    
    // ProjectConfig
    /// <summary>
    /// Named view settings from a JSON file: {Filters: {name: {Field, Operator, CompareValue}},
    /// Orders: {name: {Field, Direction}}, Groups: {name: {Field}}}.
    /// </summary>
    public class ProjectConfig
    {
        /// <summary>
        /// Decoded top level of the config file; it stays null until Load runs, and each Load
        /// replaces it.
        /// </summary>
        protected Hashtable Config;
        public void Load(string configPath)
        {
            Config = (Hashtable)Utils.JSON.Decode(Utils.File.Read(configPath));
        }
        public Hashtable GetFilter(string name)
        {
            return GetSetting("Filters", name);
        }
        public Hashtable GetOrder(string name)
        {
            return GetSetting("Orders", name);
        }
        public Hashtable GetGroup(string name)
        {
            return GetSetting("Groups", name);
        }
        /// <summary>
        /// Null when nothing is loaded, or the file holds no such setting.
        /// </summary>
        protected Hashtable GetSetting(string kind, string name)
        {
            Hashtable settings = Config == null ? null : Config[kind] as Hashtable;
            return settings == null ? null : settings[name] as Hashtable;
        }
    }
}




namespace MeltaZa.Data
{
    using System;
    using System.Collections;
    
    public class ProjectSortOrder
    {
        private bool _Applied = false;
        public bool Applied { get { return _Applied; } }
        public virtual void Apply()
        {
            _Applied = true;
        }
        public virtual void ClearApply()
        {
            _Applied = false;
        }
        public virtual ArrayList Sort(ArrayList Tasks)
        {
            return Tasks;
        }
    }
    
    public class DefaultSortOrder : ProjectSortOrder
    {
        protected string Field;
        protected string Direction;
        /// <summary>
        /// Overloads rather than overrides the base Apply. Lowercasing the direction lets any
        /// casing of desc match; the method then sets Applied.
        /// </summary>
        public void Apply(string field, string direction)
        {
            this.Field = field;
            this.Direction = direction.ToLower();
            base.Apply();
        }
        public override ArrayList Sort(ArrayList Tasks)
        {
            // Until Apply, or after ClearApply, the list is left as it is.
            if (!Applied) return base.Sort(Tasks);
            // In-place selection sort. For each position, the inner loop walks from the end back
            // to it and swaps whenever the held task compares greater, so the smallest remaining
            // task lands at i1. For keys [3,1,2], i3=2 gives [2,1,3] and i3=1 gives [1,2,3].
            for (int i1 = 0, i2 = Tasks.Count; i1 < i2; i1++)
            {
                Hashtable t1 = (Hashtable)Tasks[i1];
                for (int i3 = i2 - 1 ; i3 >= i1; i3--)
                {
                    Hashtable t2 = (Hashtable)Tasks[i3];
                    int compare = Utils.Comparer.CompareTo(t1[Field], t2[Field]);
                    if (compare > 0)
                    {
                        Tasks[i3] = t1;
                        Tasks[i1] = t2;
                        t1 = t2;
                    }
                }
            }
            // Descending order is the ascending result reversed, so tasks with equal keys also
            // come out in reverse.
            if (Direction == "desc")
            {
                Tasks.Reverse();
            }
            return Tasks;
        }
    }

}
