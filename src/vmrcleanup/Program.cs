/*
 * Turns command-line switches into a cutoff date, a delete flag and a verbosity count, then runs a
 * VMRCleanerUpper over the current directory and prints totals. /before: is required. An unknown
 * switch, a date that fails to parse or a missing /before: exits with code 1, and /help or /?
 * prints usage and exits with code 0. Without /delete the run only tallies what it would remove.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace vmrcleanup
{
	class Program
	{
		static void showHelp (Version ver)
		{
			Console.WriteLine("Jalderex.net vmrcleanup version {0}", ver.ToString());
			Console.WriteLine("");
			Console.WriteLine("Usage: vmrcleanup /BEFORE:MM/DD/YYYY [/DELETE]");
			Console.WriteLine("  /?                  Show this brief help listing");
			Console.WriteLine("  /before:MM/DD/YYYY  Consider all before (but not including) the date");
			Console.WriteLine("  /delete             Actually delete (else it just counts)");
			Console.WriteLine("");
			Console.WriteLine("This program must be run in the EvoVMR directory");
		}
		
		static void Main (string[] args)
		{
			// The entry assembly's version is printed both in the help text and in the start-up
			// banner.
			var version = Assembly.GetEntryAssembly().GetName().Version;

			bool bShouldDelete = false;
			int verbose = 0;
			// Today is only a placeholder; bGotDeleteDate records whether a /before: switch
			// actually set the cutoff.
			DateTime deleteBefore = DateTime.Today;
			bool bGotDeleteDate = false;

			try {
				foreach (string s in args) {
					// SWITCH
					if (s.StartsWith("/-")) continue;
					if (s.ToLower() == "/delete") {
						bShouldDelete = true;
						continue;
					}
					if (s.ToLower().StartsWith("/help") || s.StartsWith("/?")) {
						showHelp(version);
						Environment.Exit (0);
						continue;
					}
					if (s.ToLower() == "/verbose") {
						verbose++;
						continue;
					}
					if (s.ToLower().StartsWith("/before:")) {
						// Substring(8) drops the eight characters of "/before:". For example,
						// "/before:03/15/2023" yields "03/15/2023", which the invariant culture
						// reads month first.
						string sTime = s.Substring(8);
						try {
							deleteBefore = DateTime.Parse(sTime, CultureInfo.InvariantCulture);
						}
						catch (Exception) {
							Console.WriteLine("ERROR: \"{0}\" is invalid date", sTime);
							Environment.Exit (1);
						}

						// If /before: appears more than once, the last one wins.
						bGotDeleteDate = true;
						continue;
					}
				
					// if we make it this far, it's undefined
					Console.WriteLine("ERROR: \"{0}\" is invalid cmdline param (try /help)", s);
					Environment.Exit (1);
				} // foreach s
			}
			catch (Exception ex) {
				Console.WriteLine("ERROR processing command line {0}", ex.ToString());
				Environment.Exit (1);
			}
			
			if (!bGotDeleteDate) {
				Console.WriteLine("ERROR: Missing /before:MM/DD/YYYY parameter (try /help)");
				Environment.Exit (1);
			}


			Console.WriteLine("Jalderex.net vmrcleanup, v{0}", version.ToString());


			VMRCleanerUpper vcu = new VMRCleanerUpper(".", deleteBefore);
			vcu.ShouldDelete = bShouldDelete;
			vcu.Verbose = verbose;

			DateTime tstart = DateTime.Now;
			vcu.run();
			TimeSpan tdur = DateTime.Now - tstart;

			if (vcu.nFilesDeleted == 0) {
				Console.WriteLine("No VMR files before {0} were found",deleteBefore.ToString("M/d/yyyy", CultureInfo.InvariantCulture));
			}
			else {
				Console.WriteLine("Finished in {0} seconds",tdur.TotalSeconds);
				// blocksDeleted counts 512-byte blocks, so adding 1 and halving rounds up to
				// kilobytes. For example, 3 blocks gives (3+1)/2 = 2 KB.
				Console.WriteLine("{0} {1} files, {2} dirs, {3} kbytes before {4}",
				                  vcu.ShouldDelete?"Removed":"Would have removed",
				                  vcu.nFilesDeleted,
				                  vcu.nDirectoriesDeleted,
				                  (vcu.blocksDeleted+1)/2,
				                  deleteBefore.ToString("M/d/yyyy", CultureInfo.InvariantCulture));
			}

		} // end Main()
	} // end Program
}
