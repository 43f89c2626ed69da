using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
namespace MeltaZa.Utils
{
    public class MSProject
    {
        /// <summary>
        /// 读取project文件 
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>Hashtable</returns>
        public static Hashtable Read(string fileName)
        {
            // Only the extension decides, in any case, so a folder named "x.mpp" does not count.
            bool isMppFile = System.IO.Path.GetExtension(fileName).ToLower() == ".mpp";
            Hashtable Datas = null;
            if (!isMppFile) { Datas = Import.ImportFile(fileName); } //如果是非.mpp文件，直接加载
            else
            {
                MppHandle handle = new MppHandle();
                // MPP input is converted to a temporary XML file, imported, then deleted, even when
                // the import fails.
                string xmlFile = handle.ConvertMPPtoXML(fileName);
                try
                {
                    Datas = Import.ImportFile(xmlFile);
                }
                finally
                {
                    File.Delete(xmlFile);
                }
            }
            return Datas;
        }
        /// <summary>
        /// 保存调整解决方案到文件
        /// </summary>
        public static void Write(string fileName, Hashtable dataProject)
        {
            bool isMppFile = System.IO.Path.GetExtension(fileName).ToLower() == ".mpp";
            if (!isMppFile) { Export.ToXMLFile(fileName, dataProject); } //如果是非.mpp文件，直接序列化
            else
            {
                string path = System.IO.Path.GetDirectoryName(fileName) + "\\";
                // A GUID name avoids collisions in the target folder; the temporary XML is written
                // beside the output file and removed after conversion.
                string _converfile = path + Guid.NewGuid().ToString() + ".xml";
                Export.ToXMLFile(_converfile, dataProject);//先序列化
                //将xml转换成mpp文档
                MppHandle handle = new MppHandle();
                try
                {
                    handle.ConvertXMLtoMPP(fileName, _converfile);
                }
                finally
                {
                    File.Delete(_converfile);
                }
            }
        }
    }
}
