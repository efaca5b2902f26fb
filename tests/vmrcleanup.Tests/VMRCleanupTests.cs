/*
 * These tests run the built vmrcleanup.dll through dotnet, the way users start it, against a
 * throwaway tree of client/date folders. They then check the exit code, the printed summary and
 * which files are left. xUnit builds a new instance for each test, so the constructor seeds a
 * fresh tree and Dispose removes it. The field locale changes the environment only for run calls
 * made after it is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace vmrcleanup.Tests
{
	// Each test starts the built program as its users do, in a fresh EvoVMR tree.
	public class VMRCleanupTests : IDisposable
	{
		/// <summary>
		/// A new Guid for each instance keeps tests that run in parallel or again later from
		/// sharing one tree.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "vmrcleanup-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// While this is null, the child process inherits the test's own environment.
		/// </summary>
		string locale;

		public VMRCleanupTests ()
		{
			// before 3/1/2024: 100/120123 (Dec 1 2023, with a nested folder) and 200/010524 (Jan 5 2024);
			// 600+600+2 bytes are 5 blocks one file at a time (3 kbytes), 3 blocks added up (2 kbytes).
			// They stay: the date itself (030124), no valid date (133124), a non-digit client (abc).
			var files = new[] { ("100/120123/a", 600), ("100/120123/sub/b", 600), ("200/010524/c", 2),
			                    ("100/030124/d", 1), ("100/133124/e", 1), ("abc/010124/f", 1) };
			foreach (var (name, size) in files) {
				string path = Path.Combine(root, name);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, new byte[size]);
			}
		}

		public void Dispose ()
		{
			// The delete is recursive, so whatever the program left behind goes with the tree.
			Directory.Delete(root, true);
		}

		(int code, string output) run (params string[] args)
		{
			// The program works on its current directory, so it is pointed at the tree. Only
			// standard output is captured, so the error text in ErrorsExitOne must appear there.
			var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardOutput = true };
			if (locale != null) psi.Environment["LC_ALL"] = locale;
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "vmrcleanup.dll"));
			foreach (string a in args) psi.ArgumentList.Add(a);
			using var p = Process.Start(psi);
			// Reading to the end before WaitForExit keeps a full pipe from blocking the child.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return (p.ExitCode, output);
		}

		string[] filesLeft ()
		{
			// Relative paths in ordinal order give Assert.Equal a stable array.
			return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
				.Select(f => Path.GetRelativePath(root, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void HelpPrintsUsage ()
		{
			foreach (string sw in new[] { "/?", "/help" }) {
				var (code, output) = run(sw);
				Assert.Equal(0, code);
				Assert.Contains("Usage: vmrcleanup /BEFORE:MM/DD/YYYY [/DELETE]", output);
			}
		}

		[Fact]
		public void CountDeletesNothing ()
		{
			var (code, output) = run("/before:03/01/2024");
			Assert.Equal(0, code);
			Assert.Contains("Would have removed 3 files, 3 dirs, 3 kbytes before 3/1/2024", output);
			// where the day comes first, the switch is still read and printed month first
			locale = "de_DE.UTF-8";
			Assert.Contains("Would have removed 3 files, 3 dirs, 3 kbytes before 3/1/2024", run("/before:03/01/2024").output);
			// Without /delete, all six seeded files remain.
			Assert.Equal(6, filesLeft().Length);
		}

		[Fact]
		public void DeleteRemovesOnlyOldDateFolders ()
		{
			var (code, output) = run("/verbose", "/-x", "/before:03/01/2024", "/delete");
			Assert.Equal(0, code);
			Assert.Contains("Removed 3 files, 3 dirs, 3 kbytes before 3/1/2024", output);
			Assert.Equal(new[] { "100/030124/d", "100/133124/e", "abc/010124/f" }, filesLeft());
			// Removing a date folder takes its nested sub folder with it.
			Assert.False(Directory.Exists(Path.Combine(root, "100/120123")));
		}

		[Fact]
		public void NothingOldEnough ()
		{
			var (code, output) = run("/before:01/01/2020");
			Assert.Equal(0, code);
			Assert.Contains("No VMR files before 1/1/2020 were found", output);
		}

		[Fact]
		public void ErrorsExitOne ()
		{
			var cases = new[] {
				(new string[0], "ERROR: Missing /before:MM/DD/YYYY parameter (try /help)"),
				(new[] { "/before:13/45/2024" }, "ERROR: \"13/45/2024\" is invalid date"),
				(new[] { "/before:03/01/2024", "/bogus" }, "ERROR: \"/bogus\" is invalid cmdline param (try /help)"),
			};
			foreach (var (args, error) in cases) {
				var (code, output) = run(args);
				Assert.Equal(1, code);
				Assert.Contains(error, output);
			}
			// No failing command line touched the tree.
			Assert.Equal(6, filesLeft().Length);
		}
	}
}
