/*
 * Tests the in-memory views over a task list: DefaultFilter keeps the tasks that meet one
 * condition on a field, DefaultSortOrder orders them by a field, and DefaultGroup gathers them by
 * a field's value. ProjectConfig is also tested: it loads named filter, order and group settings
 * from a JSON file. Each test decodes the same four tasks afresh, and one task, Tidy, has no
 * Owner, so the missing-value cases run alongside the ordinary ones.
 */
using System;
using System.Collections;
using System.IO;
using MeltaZa.Data;
using MeltaZa.Utils;
using Xunit;

namespace MeltaZa.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Decodes a new list on every call, so nothing one check does to a list can reach the
        /// next; durations 3, 1, 5, 3 give ties for the == and != cases.
        /// </summary>
        static ArrayList Tasks()
        {
            return (ArrayList)JSON.Decode(
                "[{Name:'Paint walls',Duration:3,Owner:'Ann'},{Name:'Plan',Duration:1,Owner:'Bo'}," +
                "{Name:'Paint doors',Duration:5,Owner:'Ann'},{Name:'Tidy',Duration:3}]");
        }

        static string[] Names(ArrayList tasks)
        {
            return Array.ConvertAll(tasks.ToArray(), t => (string)((Hashtable)t)["Name"]);
        }

        /// <summary>
        /// A new filter per call holds just this one condition; the names come back in the order
        /// the filter returns the kept tasks.
        /// </summary>
        static string[] Filter(string field, string op, object value)
        {
            DefaultFilter filter = new DefaultFilter();
            filter.Apply(field, op, value);
            return Names(filter.Filter(Tasks()));
        }

        [Fact]
        public void FilterKeepsTheMatchingTasks()
        {
            Assert.Equal(new[] { "Paint walls", "Paint doors", "Tidy" }, Filter("Duration", ">", 2));
            Assert.Equal(new[] { "Plan" }, Filter("Duration", "<", 3));
            Assert.Equal(new[] { "Paint walls", "Tidy" }, Filter("Duration", "==", 3));
            Assert.Equal(new[] { "Plan", "Paint doors" }, Filter("Duration", "!=", 3));
            Assert.Equal(new[] { "Paint walls", "Plan", "Tidy" }, Filter("Duration", "<=", 3));
            Assert.Equal(new[] { "Paint walls", "Paint doors", "Tidy" }, Filter("Duration", ">=", 3));
            // Operator names are matched in any case, so LIKE behaves as like does.
            Assert.Equal(new[] { "Paint walls", "Paint doors" }, Filter("Name", "LIKE", "Paint"));
            Assert.Equal(new[] { "Plan", "Tidy" }, Filter("Name", "not like", "Paint"));
            // A missing value is empty, below any other.
            Assert.Equal(new[] { "Tidy" }, Filter("Owner", "<", "Ann"));
            // Without the space the operator is still accepted: Paint walls and Paint doors are
            // owned by Ann, whose name matches A; Plan's Bo does not match, and Tidy has no owner,
            // so both are kept.
            Assert.Equal(new[] { "Plan", "Tidy" }, Filter("Owner", "notlike", "A"));
            // An operator the filter does not know keeps no task at all.
            Assert.Empty(Filter("Duration", "~", 3));

            // Before Apply and after ClearApply every task is kept.
            DefaultFilter filter = new DefaultFilter();
            Assert.Equal(4, filter.Filter(Tasks()).Count);
            filter.Apply("Duration", ">", 3);
            filter.ClearApply();
            Assert.Equal(4, filter.Filter(Tasks()).Count);
        }

        [Fact]
        public void SortOrdersTheTasks()
        {
            DefaultSortOrder order = new DefaultSortOrder();
            order.Apply("Duration", "asc");
            ArrayList sorted = order.Sort(Tasks());
            // JSON numbers decode as long, so the expected durations are written 1L, 3L and so on.
            Assert.Equal(new object[] { 1L, 3L, 3L, 5L }, Array.ConvertAll(sorted.ToArray(), t => ((Hashtable)t)["Duration"]));

            // Descending puts the task without an owner last.
            order.Apply("Owner", "DESC");
            // Owner descending gives Bo (Plan) first, then Ann's two tasks, then Tidy, which has
            // no owner.
            string[] names = Names(order.Sort(Tasks()));
            Assert.Equal("Plan", names[0]);
            Assert.Equal("Tidy", names[3]);
        }

        [Fact]
        public void GroupGathersTasksByValue()
        {
            DefaultGroup group = new DefaultGroup();
            group.Apply("Owner");

            // Groups follow the order in which each value first appears: Ann (Paint walls, Paint
            // doors), then Bo (Plan), then no owner (Tidy).
            Assert.Equal(new[] { "Paint walls", "Paint doors", "Plan", "Tidy" }, Names(group.GroupBy(Tasks())));
            group.Apply("Duration");
            // By duration the first value seen is 3 (Paint walls, Tidy), then 1 (Plan), then 5
            // (Paint doors).
            Assert.Equal(new[] { "Paint walls", "Tidy", "Plan", "Paint doors" }, Names(group.GroupBy(Tasks())));
        }

        [Fact]
        public void ConfigGivesTheNamedSettings()
        {
            string path = Path.Combine(TestData.Folder(), "views.json");
            // The file holds three sections, Filters, Orders and Groups, each a map from a
            // setting's name to its fields.
            MeltaZa.Utils.File.Write(path,
                "{Filters:{long:{Field:'Duration',Operator:'>=',CompareValue:3}},Orders:{byName:{Field:'Name',Direction:'desc'}},Groups:{byOwner:{Field:'Owner'}}}");
            ProjectConfig config = new ProjectConfig();
            config.Load(path);

            Hashtable setting = config.GetFilter("long");
            DefaultFilter filter = new DefaultFilter();
            filter.Apply((string)setting["Field"], (string)setting["Operator"], setting["CompareValue"]);
            Assert.Equal(new[] { "Paint walls", "Paint doors", "Tidy" }, Names(filter.Filter(Tasks())));
            Assert.Equal("desc", config.GetOrder("byName")["Direction"]);
            Assert.Equal("Owner", config.GetGroup("byOwner")["Field"]);
            // A name is looked up only in its own section, so an order's name gives no filter.
            Assert.Null(config.GetFilter("byName"));
            Assert.Null(config.GetOrder("none"));
            // A config that was never loaded returns null rather than throwing.
            Assert.Null(new ProjectConfig().GetGroup("byOwner"));
        }
    }
}
