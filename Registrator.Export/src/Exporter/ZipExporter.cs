/*
 * Gives the base zip exporter its file checks on the Java file system: whether a file exists, and
 * deletion of temporary files, both done through java.io.File.
 */
using Java.IO;
using Java.Util.Zip;
using Jalmenex.Base.Extensions;
using Registrator.DAL;
using Registrator.DAL.Db.Models;


namespace Registrator.Export.Exporter
{
    public class ZipExporter : DAL.Exporter.ZipExporter
    {
        public ZipExporter(IRegistratorInfo registratorInfo, string rootDir = "") : base(registratorInfo, rootDir)
        { }

        protected override bool CheckFileExist(string fileName)
        {
            return new File(fileName).Exists();
        }

        protected override void DeleteTempFile(string fileName)
        {
            new File(fileName).Delete();
        }
    }
}
