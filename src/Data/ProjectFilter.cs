/*
 * Decides which task hashtables a list view keeps. The base ProjectFilter only records whether it
 * has been applied and returns the list it is given. DefaultFilter stores a field name, an
 * operator and a compare value through its three-argument Apply, which also sets the applied flag.
 * From then on, Filter builds a new list of the tasks that pass. ClearApply turns the flag off, so
 * the tasks pass through again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MeltaZa.Utils;

namespace MeltaZa.Data
{
    public class ProjectFilter
    {
        bool _Applied = false;
        public bool Applied
        {
            get { return _Applied; }
        }

        public virtual void Apply()
        {
            _Applied = true;
        }

        public virtual void ClearApply()
        {
            _Applied = false;
        }

        /// <summary>
        /// The base filter returns the same ArrayList instance it was given, not a copy.
        /// </summary>
        public virtual  ArrayList Filter(ArrayList Tasks)
        {
            return Tasks;
        }
    }

    public class DefaultFilter : ProjectFilter
    {
        /// <summary>
        /// 比较字段
        /// </summary>
        public string Field;
        /// <summary>
        /// 比较操作符
        /// </summary>
        public string Operator;
        /// <summary>
        /// 比较字段的比较值
        /// </summary>
        public object CompareValue;

        public void Apply(string field, string Operator, object compareValue)
        { 
            Field = field;
            // The operator is lowercased so that "LIKE" or "Not Like" reach the lowercase branches
            // below. A null operator throws here, before the filter is marked applied.
            this.Operator = Operator.ToLower();
            CompareValue = compareValue;

            // The applied flag is set only after all three criteria are stored.
            base.Apply();
        }

        public override ArrayList Filter(ArrayList Tasks)
        {
            // Until Apply, or after ClearApply, every task is kept.
            if (!Applied) return base.Filter(Tasks);
            ArrayList filtered = new ArrayList();
            // Each item is cast to Hashtable, so an item of any other type throws
            // InvalidCastException.
            foreach (Hashtable task in Tasks)
            {
                 object fvalue = task[Field];
                 object cvalue = CompareValue;

                 // Only the six relational branches read this sign. The like branches match on
                 // substrings instead.
                 int compare = MeltaZa.Utils.Comparer.CompareTo(fvalue, cvalue);

                 if (Operator == ">")
                 {
                     if (compare > 0) filtered.Add(task);
                 }
                 else if (Operator == "<")
                 {
                     if (compare < 0) filtered.Add(task);
                 }
                 else if (Operator == "==")
                 {
                     if (compare == 0) filtered.Add(task);
                 }
                 else if (Operator == "!=")
                 {
                     if (compare != 0) filtered.Add(task);
                 }
                 else if (Operator == "<=")
                 {
                     if (compare <= 0) filtered.Add(task);
                 }
                 else if (Operator == ">=")
                 {
                     if (compare >= 0) filtered.Add(task);
                 }
                 else if (Operator == "like")
                 {
                     // The task is kept when the field text contains the value text. For example,
                     // "Design review" contains "review". A null on either side drops the task.
                     if (fvalue != null && cvalue != null && fvalue.ToString().IndexOf(cvalue.ToString()) != -1)
                     {
                         filtered.Add(task);
                     }
                 }
                 else if(Operator == "not like" || Operator == "notlike") 
                 {
                     // This is the exact complement of like, so a task with a null field or a null
                     // compare value is kept.
                     if (fvalue == null || cvalue == null || fvalue.ToString().IndexOf(cvalue.ToString()) == -1)
                     {
                         filtered.Add(task);
                     }
                 }

            }
            // An operator that matches no branch adds nothing, so it yields an empty list.
            return filtered;
        }

    }

}
