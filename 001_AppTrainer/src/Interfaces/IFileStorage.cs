/*
 * Platform file storage contract. It covers existence checks, full paths, saving, checksums with a
 * caller-chosen HashAlgorithm, file listing and info, and reads of bytes or text in both sync and
 * async form.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace AppTrainer.Interfaces
{
	public interface IFileStorage
	{
		bool CheckIfFileExists(string fileName);

		string GetFullPath(string fileName);

		Task<string> SaveFile(byte[] fileData, string fileName);

		string GetFileChecksum(string fileName, HashAlgorithm algorithm);

		string[] GetFiles();

		Dictionary<string, long> GetFilesInfo();

		/// <summary>
		/// The argument is a count of days, and the result is a bool.
		/// </summary>
		bool DeleteOldFiles(int deleteOlderThanDays);

		Task<byte[]> ReadAsBytesAsync(string filename);

		byte[] ReadAsBytes(string filename);

		Task<string> ReadAsStringAsync(string filename);

		string ReadAsString(string filename);
	}
}
