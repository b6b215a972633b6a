/*
 * Runs the example program with console output captured and checks its report: the hero reaches
 * the lock, the lock opens and is removed, the ghoul does not end where it started, the save is
 * written, and no exceptions are printed.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheExampleWalksTheHeroToTheLockAndSaves()
	{
		StringWriter output = new StringWriter();
		System.Console.SetOut(output);
		// Standard output is restored in finally, so a failing run still leaves later tests
		// writing to the real console.
		try { Program.Main(); }
		finally { System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true }); }
		string text = output.ToString();
		Assert.Contains("t=3s hero at (0.0, 0.0, 12.0)", text);
		Assert.Contains("lock open: True, lock gone: True", text);
		Assert.DoesNotContain("the ghoul came from (3.0, 0.0, 16.0) to (3.0, 0.0, 16.0)", text);
		Assert.Contains("save written: True", text);
		Assert.DoesNotContain("exceptions", text);
	}
}
