/*
 * Tests the read side of a loaded project. Project.GetCollapsedView pages the visible rows and
 * lists the off-page tasks linked to them. GetDataView and the lookups walk the task tree, and
 * Project.Encode compacts large projects. DataGantt and DataTree page and filter rows after the
 * expand and collapse rules read from the _ECCONFIG query value. With everything expanded, the
 * Tree fixture gives rows s, a, b, c, d, e with IDs 1 to 6.
 */
using System;
using System.Collections;
using System.Web;
using MeltaZa.Data;
using MeltaZa.Utils;
using Xunit;

namespace MeltaZa.Tests
{
    public class ViewTests
    {
        // S (A, B), C (D), E; B follows A and E follows D.
        const string Tree =
            "[{UID:'s',Name:'S',children:[{UID:'a',Name:'A',Start:'2026-01-05T00:00:00',Finish:'2026-01-06T00:00:00'}," +
            "{UID:'b',Name:'B',Start:'2026-01-02T00:00:00',Finish:'2026-01-06T00:00:00',PredecessorLink:[{PredecessorUID:'a',Type:1}]}]}," +
            "{UID:'c',Name:'C',children:[{UID:'d',Name:'D'}]}," +
            "{UID:'e',Name:'E',Start:'2026-03-30T00:00:00',Finish:'2026-04-01T00:00:00',PredecessorLink:[{PredecessorUID:'d',Type:1}]}]";

        /// <summary>
        /// Loads the Tree fixture with a single resource, r, and runs no scheduling.
        /// </summary>
        static Project Load()
        {
            Project project = new Project();
            Hashtable data = TestData.Project(Tree);
            data["Resources"] = JSON.Decode("[{UID:'r',Name:'Ann'}]");
            project.Load(data);
            return project;
        }

        /// <summary>
        /// Returns the UIDs as strings, whatever type they were decoded as.
        /// </summary>
        static string[] UIDs(object tasks)
        {
            return Array.ConvertAll(((ArrayList)tasks).ToArray(), t => Convert.ToString(((Hashtable)t)["UID"]));
        }

        /// <summary>
        /// Every call shows summaries and selects B; view sets the CollapsedView window, and the
        /// JSON text the method returns is decoded for the assertions.
        /// </summary>
        static Hashtable CollapsedView(Project project, string view)
        {
            Hashtable param = (Hashtable)JSON.Decode("{ShowSummary:true,SelectedTaskUID:'b',CollapsedView:" + view + "}");
            return (Hashtable)JSON.Decode(project.GetCollapsedView(param));
        }

        [Fact]
        public void CollapsedViewGivesThePageAndItsLinks()
        {
            // EndRow is inclusive: rows 0 to 2 give three tasks.
            Hashtable view = CollapsedView(Load(), "{StartRow:0,EndRow:2,ExpandedAll:true,Nodes:[]}");

            Assert.Equal(new[] { "s", "a", "b" }, UIDs(view["Tasks"]));
            // TaskCount counts every visible row, not just the page.
            Assert.Equal(6L, view["TaskCount"]);
            Assert.Equal("B", ((Hashtable)view["SelectedTask"])["Name"]);
            // The view's dates span all tasks, not just the page: B starts on day 2, before the
            // project's own start, and E, off the page, finishes on 1 April.
            Assert.Equal(TestData.Day(2), view["ViewStartDate"]);
            Assert.Equal(new DateTime(2026, 4, 1), view["ViewFinishDate"]);
            // B's link to A is filled in with A's name and its row ID, 2.
            Hashtable link = (Hashtable)((ArrayList)((Hashtable)((ArrayList)view["Tasks"])[2])["PredecessorLink"])[0];
            Assert.Equal("A", link["PredecessorName"]);
            Assert.Equal(2L, link["PredecessorID"]);
            // A, B's only predecessor, is on the page, so there is no link task to add.
            Assert.Empty((ArrayList)view["LinkTasks"]);
        }

        [Fact]
        public void CollapsedViewHidesCollapsedChildrenAndFollowsTheStartTask()
        {
            Project project = Load();

            // With ExpandedAll true, Nodes lists collapsed tasks: hiding A and B leaves s, c, d
            // and e, so TaskCount drops to 4 and rows 1–2 are C and D.
            Hashtable collapsed = CollapsedView(project, "{StartRow:1,EndRow:2,ExpandedAll:true,Nodes:['s']}");
            Assert.Equal(new[] { "c", "d" }, UIDs(collapsed["Tasks"]));
            Assert.Equal(4L, collapsed["TaskCount"]);
            // E, off the page, follows D on it.
            Assert.Equal(new[] { "e" }, UIDs(collapsed["LinkTasks"]));

            // ExpandedAll false collapses everything, yet StartTaskUID d asks for D first, so C is
            // opened to show it, the window moves to D's row 2, and two rows follow.
            Hashtable moved = CollapsedView(project, "{StartRow:0,EndRow:1,ExpandedAll:false,Nodes:[],StartTaskUID:'d'}");
            Assert.Equal(new[] { "d", "e" }, UIDs(moved["Tasks"]));
            Hashtable window = (Hashtable)moved["CollapsedView"];
            Assert.Equal(2L, window["StartRow"]);
            // With ExpandedAll false, the Nodes sent back are the opened tasks, here C alone.
            Assert.Equal(new[] { "c" }, Array.ConvertAll(((ArrayList)window["Nodes"]).ToArray(), n => n.ToString()));

            // B, shown by an earlier view and hidden now, is no link task of the page.
            Project linked = new Project();
            linked.Load(TestData.Project(
                "[{UID:'s',Name:'S',children:[{UID:'a',Name:'A'},{UID:'b',Name:'B',PredecessorLink:[{PredecessorUID:'c',Type:1}]}]},{UID:'c',Name:'C'},{UID:'d',Name:'D'}]"));
            // EndRow 9 runs past the six rows and shows them all, B included.
            CollapsedView(linked, "{StartRow:0,EndRow:9,ExpandedAll:true,Nodes:[]}");
            Assert.Empty((ArrayList)CollapsedView(linked, "{StartRow:0,EndRow:1,ExpandedAll:true,Nodes:['s']}")["LinkTasks"]);
        }

        [Fact]
        public void DataViewAddsOrDropsSummaries()
        {
            Project project = Load();
            // B is passed twice and its summary not at all.
            ArrayList rows = new ArrayList { project.GetTaskByUID("b"), project.GetTaskByUID("e"), project.GetTaskByUID("b") };

            // The data view adds B's summary S in front and lists B only once.
            Assert.Equal(new[] { "s", "b", "e" }, UIDs(project.GetDataView(rows)["Tasks"]));
            project.ShowSummary = false;
            // With ShowSummary off, the whole task list loses S and C and keeps only the leaves.
            Assert.Equal(new[] { "a", "b", "d", "e" }, UIDs(project.GetDataView(project.GetTaskList())["Tasks"]));
        }

        [Fact]
        public void TaskLookUps()
        {
            Project project = Load();

            // IDs follow row order in the fully expanded tree, so ID 5 is D.
            Assert.Equal("D", project.GetTaskByID(5)["Name"]);
            // S is a top-level task, so its parent is the project's root task, found through
            // RootUID.
            Assert.Equal(project.RootUID, project.GetParentTask("s")["UID"]);
            // GetParentTask takes either a UID or the task Hashtable.
            Assert.Equal("c", project.GetParentTask(project.GetTaskByUID("d"))["UID"]);
            // GetAncestors leaves out the root, so D's only ancestor is C.
            Assert.Equal(new[] { "c" }, UIDs(project.GetAncestors("d")));
            Assert.True(project.IsAncestor("s", "b"));
            Assert.False(project.IsAncestor("c", "b"));
            // Returns all descendants of S in tree order.
            Assert.Equal(new[] { "a", "b" }, UIDs(project.GetTaskAllNodes("s")));
            // The index counts among S's children.
            Assert.Equal("b", project.GetTaskAt("s", 1)["UID"]);
            // E is third among the top-level tasks s, c and e, hence 2 and not its row number; an
            // unknown UID gives -1.
            Assert.Equal(2, project.IndexOfTask("e"));
            Assert.Equal(-1, project.IndexOfTask("x"));
            Assert.Equal("a", project.GetPredecessorLink("b", "a")["PredecessorUID"]);
            // There is no link from E to B, so the result is null rather than an exception.
            Assert.Null(project.GetPredecessorLink("b", "e"));
            Assert.Equal("Ann", project.GetResourceByUID("r")["Name"]);
        }

        /// <summary>
        /// A three-level chain A &gt; B &gt; C whose TaskCount is set by hand; Encode reads this
        /// value, not the real count of three tasks, to choose its form.
        /// </summary>
        static Hashtable Nested(int taskCount)
        {
            Hashtable project = (Hashtable)JSON.Decode("{Name:'P',Tasks:[{UID:'a',Name:'A',children:[{UID:'b',Name:'B',children:[{UID:'c',Name:'C'}]}]}]}");
            project["TaskCount"] = taskCount;
            return project;
        }

        [Fact]
        public void EncodeTurnsTasksIntoArraysOverAThousand()
        {
            // Over 1000, each task becomes an array, and TASKMAP gives the index of every field,
            // children included, so nested tasks are arrays inside arrays.
            Hashtable encoded = (Hashtable)JSON.Decode(Project.Encode(Nested(1001)));

            Hashtable map = (Hashtable)encoded["TASKMAP"];
            ArrayList a = (ArrayList)((ArrayList)encoded["Tasks"])[0];
            Assert.Equal("A", a[Convert.ToInt32(map["Name"])]);
            ArrayList b = (ArrayList)((ArrayList)a[Convert.ToInt32(map["children"])])[0];
            ArrayList c = (ArrayList)((ArrayList)b[Convert.ToInt32(map["children"])])[0];
            Assert.Equal("C", c[Convert.ToInt32(map["Name"])]);
            // The array form also carries ParentTaskUID, which the input never had.
            Assert.Equal("b", c[Convert.ToInt32(map["ParentTaskUID"])]);

            Hashtable small = (Hashtable)JSON.Decode(Project.Encode(Nested(1000)));
            // At exactly 1000 the tasks stay objects and no TASKMAP is sent.
            Assert.Null(small["TASKMAP"]);
            Assert.Equal("A", ((Hashtable)((ArrayList)small["Tasks"])[0])["Name"]);
        }

        static HttpRequest Request(string config)
        {
            // A request whose query string holds the expand/collapse config, URL-encoded, under
            // _ECCONFIG.
            return new HttpRequest("", "http://localhost/gantt", "_ECCONFIG=" + HttpUtility.UrlEncode(config));
        }

        [Fact]
        public void DataGanttPagesTheCollapsedView()
        {
            DataGantt gantt = new DataGantt();
            gantt.LoadData(TestData.Project(Tree));
            // Everything is expanded except C, so the visible rows are s, a, b, c and e, with D
            // hidden.
            gantt.LoadExpandCollapseConfig(Request("{expandAll:true,collapseNodes:['c']}"));

            Hashtable page = gantt.GetPagedData(0, 2);

            Assert.Equal(new[] { "s", "a" }, UIDs(page["Tasks"]));
            // total counts all 5 visible rows, as an int.
            Assert.Equal(5, page["total"]);
            Hashtable s = (Hashtable)((ArrayList)page["Tasks"])[0];
            // The page rows gain ID, Summary and OutlineNumber, which the input lacks; A is 1.1
            // under S.
            Assert.Equal(1L, s["ID"]);
            Assert.Equal(1L, s["Summary"]);
            Assert.Equal("1.1", ((Hashtable)((ArrayList)page["Tasks"])[1])["OutlineNumber"]);
            // B is off the page but follows A on it, so it is the one link task, and its link is
            // filled in with A's row ID 2 and A's name.
            Hashtable b = (Hashtable)Assert.Single((ArrayList)page["LinkTasks"]);
            Assert.Equal("b", b["UID"]);
            Hashtable link = (Hashtable)((ArrayList)b["PredecessorLink"])[0];
            Assert.Equal(2, link["PredecessorID"]);
            Assert.Equal("A", link["PredecessorName"]);
            // As in the project view, the date range covers all tasks, from B's day 2 to E's
            // finish.
            Assert.Equal(TestData.Day(2), page["ViewStartDate"]);
            Assert.Equal(new DateTime(2026, 4, 1), page["ViewFinishDate"]);
            // The last page is the one asked past the end.
            Assert.Equal(new[] { "e" }, UIDs(gantt.GetPagedData(7, 2)["Tasks"]));

            // With numeric UIDs, linked tasks on the page are no link tasks either.
            DataGantt numeric = new DataGantt();
            // The UIDs are numbers here, and B and its predecessor A are both on the page.
            numeric.LoadData(TestData.Project("[{UID:1,Name:'A'},{UID:2,Name:'B',PredecessorLink:[{PredecessorUID:1,Type:1}]}]"));
            Assert.Empty((ArrayList)numeric.GetPagedData(0, 2)["LinkTasks"]);
        }

        /// <summary>
        /// Rows 1 and 5 are roots, 2 and 4 are children of 1, and 3 is a child of 2.
        /// </summary>
        static DataTree List(DataTree tree)
        {
            tree.LoadList((ArrayList)JSON.Decode(
                "[{id:'1',pid:'-1'},{id:'2',pid:'1'},{id:'3',pid:'2'},{id:'4',pid:'1'},{id:'5',pid:'-1'}]"));
            return tree;
        }

        static string[] Ids(ArrayList nodes)
        {
            return Array.ConvertAll(nodes.ToArray(), n => Convert.ToString(((Hashtable)n)["id"]));
        }

        [Fact]
        public void DataTreeFiltersWithAncestorsInTreeOrder()
        {
            DataTree tree = List(new DataTree());

            // Filters by three ids: 9 matches nothing and is dropped, and 3 brings in its
            // ancestors 1 and 2.
            tree.CreateDataView((ArrayList)JSON.Decode("[{id:'3'},{id:'9'},{id:'5'}]"));

            // The view keeps tree order, with ancestors before descendants.
            Assert.Equal(new[] { "1", "2", "3", "5" }, Ids(tree.GetDataView()));
            // With no config everything is expanded, so the collapsed view equals the filtered
            // one.
            Assert.Equal(new[] { "1", "2", "3", "5" }, Ids(tree.GetCollapsedView()));
            // Page index 1 of size 3 skips the first three rows, leaving only 5.
            Assert.Equal(new[] { "5" }, Ids(tree.GetPagedNodes(1, 3)));
            // Ancestors come root first.
            Assert.Equal(new[] { "1", "2" }, Ids(tree.GetAncestors("3")));
            Assert.True(tree.IsAncestor("1", "3"));
            Assert.False(tree.IsAncestor("4", "3"));
            Assert.Equal("2", tree.GetParentNode("3")["id"]);
            // Child lookups use the whole tree, so 4 is returned even though the filter hid it.
            Assert.Equal(new[] { "2", "4" }, Ids(tree.GetChildNodes("1")));
        }

        [Fact]
        public void DataTreeExpandCollapseRules()
        {
            DataTree tree = List(new DataTree());

            // expandLevels [0] opens only the top-level nodes, so 1 shows 2 and 4 but 2 stays shut
            // over 3; collapsing 5 hides nothing, since it has no children.
            tree.LoadExpandCollapseConfig(Request("{expandAll:false,expandLevels:[0],collapseNodes:['5']}"));
            Assert.Equal(new[] { "1", "2", "4", "5" }, Ids(tree.GetCollapsedView()));

            // Node rules win over level rules: level 0 is collapsed, but 1 is expanded by name,
            // and 2 is collapsed by name, which again hides 3.
            tree.LoadExpandCollapseConfig(Request("{expandAll:true,collapseLevels:[0],expandNodes:['1'],collapseNodes:['2']}"));
            Assert.Equal(new[] { "1", "2", "4", "5" }, Ids(tree.GetCollapsedView()));

            // A request without _ECCONFIG replaces the earlier config, and all five rows show
            // again.
            tree.LoadExpandCollapseConfig(new HttpRequest("", "http://localhost/gantt", ""));
            Assert.Equal(5, tree.GetCollapsedCount());
        }
    }
}
