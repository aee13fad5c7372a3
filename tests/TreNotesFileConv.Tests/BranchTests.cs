/*
 * Checks progress roll-up, branch statistics and unique paths on a small item tree, and the
 * mappings StdColours makes between colours, indexes and display values.
 */
using System.Drawing;
using Xunit;

namespace TreNotes.Tests
{
	public class BranchTests
	{
		[Fact]
		public void ProgressRollsUpAndBranchesCountAndName()
		{
			RootItem root = new RootItem();
			StdItem2 project = new StdItem2 { ItemID = 4, AutoUpdate = true };
			StdItem2 phase = new StdItem2 { ItemID = 7, AutoUpdate = true };
			root.Add(project);
			project.Add(phase);
			project.Add(new StdItem2 { Progress = 100 });
			phase.Add(new StdItem2 { Progress = 50 });
			phase.Add(new StdItem2 { Progress = 0 });
			phase.Add(new StdItem2 { ItemID = 9, Progress = 100 });

			// The expected values are the means: (50+0+100)/3 = 50 for phase, then (50+100)/2 = 75
			// for project.
			Assert.Equal(50, phase.Progress);
			Assert.Equal(75, project.Progress);
			BranchStats stats = phase.CalculateStatistics();
			Assert.Equal((1, 1, 1), (stats.CountNotStarted, stats.CountInProgress, stats.CountDone));
			// The path joins item IDs from the root down with backslashes; the root, given no ID,
			// appears as 0.
			Assert.Equal("0\\4\\7\\9", phase[2].GetFullUniquePath());
		}

		[Fact]
		public void StandardColoursMapToIndexesDisplayAndContrast()
		{
			Assert.Equal(1, StdColours.GetColourIndex(unchecked((int)0xFF0000FF)));
			Assert.Equal(-1, StdColours.GetColourIndex(unchecked((int)0xFF123456)));
			Assert.Equal(StdColours.AutoColour, StdColours.GetColourForDisplay(StdColours.DefaultColour));
			Assert.Equal(Color.FromArgb(StdColours.ColourAuto), StdColours.GetColourFromDisplay(StdColours.AutoColour));
			Assert.Equal(Color.White, StdColours.ContrastColour(Color.Red));
			Assert.Equal(Color.Black, StdColours.ContrastColour(Color.Yellow));
		}
	}
}
