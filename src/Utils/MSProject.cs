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
            // The ".mpp" test looks anywhere in the lower-cased name, not only at the extension.
            bool isMppFile = !(fileName.ToLower().IndexOf(".mpp") == -1);
            Hashtable Datas = null;
            if (!isMppFile) { Datas = Import.ImportFile(fileName); } //如果是非.mpp文件，直接加载
            else
            {
                MppHandle handle = new MppHandle();
                // MPP input is converted to a temporary XML file, imported, then deleted; an
                // exception during import leaves that file behind.
                string xmlFile = handle.ConvertMPPtoXML(fileName);
                Datas = Import.ImportFile(xmlFile);
                File.Delete(xmlFile);
            }
            return Datas;
        }
        /// <summary>
        /// 保存调整解决方案到文件
        /// </summary>
        public static void Write(string fileName, Hashtable dataProject)
        {
            bool isMppFile = !(fileName.ToLower().IndexOf(".mpp") == -1);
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
                handle.ConvertXMLtoMPP(fileName, _converfile);
                File.Delete(_converfile);
            }
        }
    }
}
