/*
 * Finds client directories whose names are all digits and, inside each, subdirectories named
 * MMDDYY. Those dated before the cutoff are emptied and removed, or only counted when ShouldDelete
 * is false. The counters are public fields that accumulate across one run() call and are read
 * afterwards.
 */
using System;
using System.IO;

namespace vmrcleanup {
	class VMRCleanerUpper {
		/// <summary>
		/// File sizes are rounded up to whole units of this many bytes.
		/// </summary>
		const int blocksize = 512;
		DirectoryInfo VMRDirectory;
		DateTime deleteBeforeDate;
		int nClients;

		/// <summary>
		/// Deletion is on by default; the caller sets it explicitly.
		/// </summary>
		bool _doDelete = true;
		int _verbose = 0;

		public int Verbose { get { return _verbose; } set { _verbose = value; } }
		public bool ShouldDelete  { get { return _doDelete; } set { _doDelete = value; } }

		public int nFilesDeleted = 0;
		public int nDirectoriesDeleted = 0;
		public long blocksDeleted = 0;


		public VMRCleanerUpper (string dir, DateTime deleteBefore)
		{
			VMRDirectory = new DirectoryInfo(dir);
			deleteBeforeDate = deleteBefore;
		}

		public void run()
		{	
			// need to find out how many clients we have
			nClients = 0;
			// The first pass only counts clients, so the progress lines can show "dir N of total".
			foreach(var clientDir in VMRDirectory.GetDirectories()) {
				if (isAllDigits(clientDir.Name)) nClients++;
			}

			int dirnum = 0;
			foreach(var clientDir in VMRDirectory.GetDirectories()) {
				if (isAllDigits(clientDir.Name)) {
					dirnum++;
					Console.WriteLine("{0} client {1} (dir {2} of {3})",
					                  ShouldDelete?"Cleaning":"Checking",
					                  clientDir.Name, dirnum, nClients); 
					cleanupClient(clientDir);
				}
			}
		}

		static bool parseMMDDYY (string s, ref DateTime dt)
		{
			// "031523" gives mm 3, dd 15, yyyy 2023, so only the years 2000–2099 occur. Impossible
			// dates such as "133023" make the constructor throw, and the method returns false with
			// dt left unchanged.
			if (s.Length != 6) return false;
			if (!isAllDigits(s)) return false;
			int mm = (s[0]-'0') * 10 + (s[1] - '0');
			int dd = (s[2]-'0') * 10 + (s[3] - '0');
			int yyyy = (s[4]-'0') * 10 + (s[5] - '0') + 2000;

			try {
			dt = new DateTime(yyyy, mm, dd);
			}
			catch (Exception) { return false; }
			return true;
		}

		void cleanupClient (DirectoryInfo clientDir)
		{
			DateTime recordDate = DateTime.Today;

			foreach(var dateDir in clientDir.GetDirectories()) {
				if (!parseMMDDYY(dateDir.Name, ref recordDate)) continue;
				// The comparison is strict, so a directory dated exactly on the cutoff is kept.
				if (recordDate >= deleteBeforeDate) continue;

				recurseDelete(dateDir);
			}
		}


		void recurseDelete (DirectoryInfo topdir)
		{
			// Files go first, then subdirectories, then the directory itself, so the directory is
			// already empty when Delete() is called. The directory count includes the top date
			// directory.
			foreach (FileInfo fi in topdir.GetFiles()) {
				nFilesDeleted++;

				// Size is rounded up to blocks: 1000 bytes gives (1000+511)/512 = 2, and an empty
				// file counts 0.
				blocksDeleted += (fi.Length+(blocksize-1)) / blocksize;

				if (ShouldDelete) fi.Delete();
			}

			foreach (DirectoryInfo di in topdir.GetDirectories()) {
				recurseDelete(di);
			}
			nDirectoriesDeleted++;
			if (ShouldDelete) topdir.Delete();
		}


		static bool isAllDigits (string s)
		{
			// An empty name is not treated as all digits.
			if (s.Length == 0) return false;
			for (int i = 0; i < s.Length; i++)
				if (!char.IsDigit(s[i])) return false;
			return true;
		}

	} // end class VMRCleanerUpper
}
