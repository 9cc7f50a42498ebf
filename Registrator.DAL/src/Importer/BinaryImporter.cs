/*
 * Reads a whole file into a byte array. A missing path gives FileNoExistError with a message
 * naming the path. Any exception during reading becomes BinaryReadError.
 */
using Jalmenex.Base;
using System;
using System.IO;

namespace Registrator.DAL.Importer
{
	public class BinaryImporter : IBinaryImporter
	{
		public Result<byte[], DALError> Read(string path)
		{
			if (!File.Exists(path))
				return new Result<byte[], DALError>(DALError.FileNoExistError, string.Format("Не существует файла с именем {0}", path));

			try
			{
				using (BinaryReader b = new BinaryReader(File.OpenRead(path)))
				{
					byte[] fileBytes = new byte[b.BaseStream.Length];
					fileBytes = b.ReadBytes(fileBytes.Length);

					return new Result<byte[], DALError>(fileBytes);
				}
			}
			catch(Exception e)
            {
				return new Result<byte[], DALError>(DALError.BinaryReadError, e.Message);
            }
		}
	}
}
