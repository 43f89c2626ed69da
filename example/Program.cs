using System;
using System.Collections;
using MeltaZa.Utils;

namespace MeltaZa.Example
{
    /// <summary>
    /// Opens a Project XML or .mpp file for the Gantt, prints its scheduled tasks, and saves the
    /// project to a second path.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <input .xml or .mpp> <output .xml or .mpp>");
                return 1;
            }
            Hashtable project = PlusProject.Read(args[0]);
            ArrayList tasks = Tree.ToList((ArrayList)project["Tasks"], "-1", "children", "UID", "ParentTaskUID");
            Console.WriteLine("ID  Name                  Start       Finish      Days  Critical");
            foreach (Hashtable task in tasks)
            {
                string name = new string(' ', 2 * (Convert.ToInt32(task["OutlineLevel"]) - 1)) + task["Name"];
                Console.WriteLine("{0,-3} {1,-21} {2:yyyy-MM-dd}  {3:yyyy-MM-dd}  {4,4}  {5}",
                    task["ID"], name, task["Start"], task["Finish"], task["Duration"], task["Critical"]);
            }
            PlusProject.Write(args[1], project);
            Console.WriteLine("Saved to " + args[1]);
            return 0;
        }
    }
}
