/*
 * Tests the MeltaZa.Utils helpers one by one. Export.ToExcel runs under a hand-built HttpContext
 * whose Worker records the headers the response sends. The other tests cover JSON decoding and
 * encoding with dates and typed targets, Converter.ToClass filling Person, Tree building and
 * flattening of id/pid rows, Comparer ordering, and StringUtil and File. The Export test sets the
 * static HttpContext.Current and clears it in finally, so no other test sees the fake request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using MeltaZa.Utils;
using Xunit;

namespace MeltaZa.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Keeps the headers that the response sends.
        /// </summary>
        class Worker : SimpleWorkerRequest
        {
            /// <summary>
            /// Filled as the response sends its headers; a header sent twice keeps its last value.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            /// <summary>
            /// Application root "/" mapped to the temp folder, page chart.aspx, an empty query, and
            /// the body written to output.
            /// </summary>
            public Worker(TextWriter output) : base("/", Path.GetTempPath(), "chart.aspx", "", output)
            {
            }

            /// <summary>
            /// Known headers arrive by index; GetKnownResponseHeaderName turns the index back into
            /// its name, such as Content-Type.
            /// </summary>
            public override void SendKnownResponseHeader(int index, string value)
            {
                Headers[GetKnownResponseHeaderName(index)] = value;
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Headers[name] = value;
            }
        }

        [Fact]
        public void ToExcelSendsTheImageAsAnXlsAttachment()
        {
            StringWriter output = new StringWriter();
            Worker worker = new Worker(output);
            HttpContext.Current = new HttpContext(worker);
            try
            {
                Export.ToExcel("http://localhost/chart.png", "季度 chart");
                // Headers reach the Worker only when the response is sent, so Flush is called
                // while the context is still set.
                HttpContext.Current.Response.Flush();
            }
            finally
            {
                HttpContext.Current = null;
            }

            // Only the media type is compared, since a charset may follow the semicolon.
            Assert.Equal("application/ms-excel", worker.Headers["Content-Type"].Split(';')[0]);
            // The name is URL-encoded as UTF-8 with the space as '+', and .xls is appended to it.
            Assert.Equal("attachment;filename=%e5%ad%a3%e5%ba%a6+chart.xls", worker.Headers["Content-Disposition"]);
            // The body is an HTML table that refers to the image by its URL, not one that holds
            // the image bytes.
            Assert.Matches("<table>\\s*<tr>\\s*<td><img src=\"http://localhost/chart.png\" /></td>", output.ToString());
        }

        /// <summary>
        /// Target for Converter.ToClass, mixing fields and properties, an array, a generic list and
        /// dictionary, a nested Person, float, decimal, an enum and a nullable int.
        /// </summary>
        public class Person
        {
            public string Name;
            public DateTime Born;
            public int[] Scores;
            public Person Friend;
            public int Age { get; set; }
            public List<string> Tags { get; set; }
            public Dictionary<string, double> Rates { get; set; }
            public float Height;
            public decimal Pay;
            public DayOfWeek Rest;
            public int? Rank;
        }

        [Fact]
        public void JsonRoundTripsDatesAndFillsTypedObjects()
        {
            // Age comes as a number and Friend.Age as a string, Rest as an enum name, Born as ISO
            // date text and Time as short clock text.
            Hashtable data = (Hashtable)JSON.Decode(
                "{Name:'Ann',Age:30,Born:'2000-01-02T03:04:05',Time:'3:30',Scores:[1,2],Tags:['x','y'],Rates:{a:1.5},Friend:{Name:'Bo',Age:'7'}," +
                "Height:1.5,Pay:2.5,Rest:'Sunday',Rank:4}");

            // The ISO text becomes a DateTime, while '3:30' is left as a string.
            Assert.Equal(new DateTime(2000, 1, 2, 3, 4, 5), data["Born"]);
            Assert.Equal("3:30", data["Time"]);
            // Encoding writes the date back as ISO text with no zone, so decode, encode and decode
            // again gives an equal DateTime.
            Assert.Contains("\"Born\":\"2000-01-02T03:04:05\"", JSON.Encode(data));
            Assert.Equal(data["Born"], ((Hashtable)JSON.Decode(JSON.Encode(data)))["Born"]);

            Person person = (Person)Converter.ToClass(data, typeof(Person));
            Assert.Equal("Ann", person.Name);
            Assert.Equal(30, person.Age);
            Assert.Equal(new DateTime(2000, 1, 2, 3, 4, 5), person.Born);
            Assert.Equal(new[] { 1, 2 }, person.Scores);
            Assert.Equal(new[] { "x", "y" }, person.Tags);
            Assert.Equal(1.5, person.Rates["a"]);
            // Friend is converted as a Person too, and its Age string '7' becomes the int 7.
            Assert.Equal(7, person.Friend.Age);
            Assert.Equal(1.5f, person.Height);
            Assert.Equal(2.5m, person.Pay);
            Assert.Equal(DayOfWeek.Sunday, person.Rest);
            Assert.Equal(4, person.Rank);
            // An enum also accepts its number: 1 is DayOfWeek.Monday.
            Assert.Equal(DayOfWeek.Monday, ((Person)Converter.ToClass(JSON.Decode("{Rest:1}"), typeof(Person))).Rest);

            // Decode with a type argument goes straight to a Person, array fields included.
            Person typed = (Person)JSON.Decode("{\"Name\":\"Cy\",\"Scores\":[3]}", typeof(Person));
            Assert.Equal(new[] { 3 }, typed.Scores);
        }

        [Fact]
        public void JsonEmptyAndStringValues()
        {
            // Empty input and null map to empty strings instead of null, and a string given to
            // Encode comes back as is, without quotes.
            Assert.Equal("", JSON.Decode(""));
            Assert.Equal("", JSON.Encode(null));
            Assert.Equal("raw", JSON.Encode("raw"));
            // A quoted string whose content is JSON is decoded a second time into the object
            // inside, and its integer comes back as a long.
            Assert.Equal(2L, ((Hashtable)JSON.Decode("\"{a:2}\""))["a"]);
            // A quoted plain string stays a string, and the literal null decodes to null.
            Assert.Equal("hello", JSON.Decode("\"hello\""));
            Assert.Null(JSON.Decode("null"));
            // ToClass gives null for empty input instead of an empty Person.
            Assert.Null(Converter.ToClass("", typeof(Person)));
        }

        [Fact]
        public void TreeBuildsAndFlattens()
        {
            // Row 3 names a parent 9 that does not exist, and row 5 has no pid; both become roots
            // beside row 1.
            ArrayList rows = (ArrayList)JSON.Decode("[{id:'1',pid:'-1'},{id:'2',pid:'1'},{id:'3',pid:'9'},{id:'4',pid:'1'},{id:'5'}]");

            ArrayList tree = Tree.ToTree(rows, "children", "id", "pid");

            // Roots keep their input order, 1, 3 and 5, and row 1 holds 2 and 4 under children.
            Assert.Equal(new[] { "1", "3", "5" }, Array.ConvertAll(tree.ToArray(), r => ((Hashtable)r)["id"]));
            Assert.Equal(2, ((ArrayList)((Hashtable)tree[0])["children"]).Count);
            ArrayList list = Tree.ToList(tree, "root", "children", "id", "pid");
            // Flattening is depth-first with each parent before its children: 1, 2, 4, then 3 and
            // 5.
            Assert.Equal(new[] { "1", "2", "4", "3", "5" }, Array.ConvertAll(list.ToArray(), r => ((Hashtable)r)["id"]));
            // Every root's pid is rewritten to the given "root" value, including 3's former 9,
            // while children keep their parent's id.
            Assert.Equal(new[] { "root", "1", "1", "root", "root" }, Array.ConvertAll(list.ToArray(), r => ((Hashtable)r)["pid"]));
        }

        [Fact]
        public void CompareToOrdersEmptyFirstThenByType()
        {
            // null and "" are equal, and both sort before any other value, even 0.
            Assert.Equal(0, MeltaZa.Utils.Comparer.CompareTo(null, ""));
            Assert.Equal(-1, MeltaZa.Utils.Comparer.CompareTo(null, 1));
            Assert.Equal(1, MeltaZa.Utils.Comparer.CompareTo(0, ""));
            // Numbers compare by value across types (int 3 against decimal 2.5), false sorts
            // before true, and dates compare by time.
            Assert.Equal(1, MeltaZa.Utils.Comparer.CompareTo(3, 2.5m));
            Assert.Equal(-1, MeltaZa.Utils.Comparer.CompareTo(false, true));
            Assert.Equal(1, MeltaZa.Utils.Comparer.CompareTo(new DateTime(2026, 1, 2), new DateTime(2026, 1, 1)));
            Assert.True(MeltaZa.Utils.Comparer.CompareTo("apple", "banana") < 0);
            // Two plain objects compare as 0.
            Assert.Equal(0, MeltaZa.Utils.Comparer.CompareTo(new object(), new object()));
        }

        [Fact]
        public void StringUtilAndFile()
        {
            Assert.True(StringUtil.IsNullOrEmpty(null));
            Assert.True(StringUtil.IsNullOrEmpty(""));
            // 0 is not empty; only null and "" are.
            Assert.False(StringUtil.IsNullOrEmpty(0));
            // ToInt rounds "2.6" up to 3 and reads the leading digits of "12px", but throws when
            // there are no digits.
            Assert.Equal(3, StringUtil.ToInt("2.6"));
            Assert.Equal(12, StringUtil.ToInt("12px"));
            Assert.ThrowsAny<Exception>(() => StringUtil.ToInt("px"));

            // The file goes into a fresh temp folder, which is left behind after the test.
            string path = Path.Combine(TestData.Folder(), "a.txt");
            MeltaZa.Utils.File.Write(path, "first");
            // The second Write replaces the first text instead of appending to it.
            MeltaZa.Utils.File.Write(path, "zweite Zeile");
            Assert.Equal("zweite Zeile", MeltaZa.Utils.File.Read(path));
            Assert.True(MeltaZa.Utils.File.Exists(path));
            MeltaZa.Utils.File.Delete(path);
            Assert.False(MeltaZa.Utils.File.Exists(path));
        }
    }
}
