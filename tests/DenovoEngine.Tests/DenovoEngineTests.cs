using System.Text;
using NUnit.Framework;

namespace quasanix.denovo.Tests
{
  [TestFixture]
  public class DenovoEngineTests
  {
    // Monoisotopic residue masses.
    private const double S = 87.03203, E = 129.04259, F = 147.06841, W = 186.07931;

    private static DenovoEngine NewEngine(double ionTol, TOL_UNITS units)
    {
      var engine = new DenovoEngine();
      Assert.That(engine.setSearchParams(0, 1.0, TOL_UNITS.Da, ionTol, units, "", "", "", "", "",
                                         ENZYME_APPLY_TYPE.ENZYME_APPLY_NONE, 0), Is.True, engine.getLastErrorString());
      return engine;
    }

    private static void Run(DenovoEngine engine, DenovoQuery query, params double[] mzs)
    {
      for (int i = 0; i < mzs.Length; i++)
        query.addPeak(mzs[i], 1, 100.0, i + 1);
      query.preparePeaks();
      engine.putQuery(query);
      Assert.That(engine.isFinished(), Is.True);
    }

    private static string Residues(DenovoSolution solution)
    {
      var seq = new StringBuilder();
      for (int k = 0; k < solution.getNumberOfPeaks() - 1; k++)
      {
        DenovoResidueCombinationVector rcVec = solution.getResidueCombinationVector(k);
        for (int i = 0; i < rcVec.size(); i++)
          seq.Append(rcVec.getResidueCombination(i).getAtom(0).getName());
      }
      return seq.ToString();
    }

    [Test]
    public void PeaksSpacedByResidueMassesComeBackAsThoseResidues()
    {
      var engine = NewEngine(0.02, TOL_UNITS.Da);
      double start = 300.15;
      using (var query = new DenovoQuery(700.0, 2, engine))
      {
        // Peaks 2..6 form a ladder S, E, F, W; peaks 1 and 7 are noise.
        Run(engine, query, 250.0, start, start + S, start + S + E + 0.004, start + S + E + F, start + S + E + F + W, 611.3);
        Assert.That(engine.getNumberOfSolutions(), Is.GreaterThan(0));

        int bestScore;
        using (var best = new DenovoSolution())
        {
          Assert.That(engine.getSolution(0, best), Is.True);
          bestScore = best.getScore();
        }
        DenovoSolution bLadder = null;
        for (int i = 0; i < engine.getNumberOfSolutions() && bLadder == null; i++)
        {
          var solution = new DenovoSolution();
          Assert.That(engine.getSolution(i, solution), Is.True);
          if (solution.getPeakMergedVector(0)[0].second == denovo.ID_B_ION)
            bLadder = solution;
        }
        Assert.That(bLadder, Is.Not.Null);
        Assert.That(bLadder.getScore(), Is.EqualTo(bestScore));
        Assert.That(Residues(bLadder), Is.EqualTo("SEFW"));
        var peaks = new int[bLadder.getNumberOfPeaks()];
        for (int k = 0; k < peaks.Length; k++)
          peaks[k] = bLadder.getPeakMergedVector(k)[0].first;
        Assert.That(peaks, Is.EqualTo(new[] { 2, 3, 4, 5, 6 }));
      }
    }

    // The second spacing is off the serine mass by 0.03 Da at about 1087 Da (about 28 ppm).
    [TestCase(0.05, 0.02, TOL_UNITS.TOL_UNIT_DALTON)]
    [TestCase(0.00005, 0.00002, TOL_UNITS.TOL_UNIT_KDALTON)]
    [TestCase(40.0, 20.0, TOL_UNITS.TOL_UNIT_MMU)]
    [TestCase(0.004, 0.002, TOL_UNITS.TOL_UNIT_PERCENT)]
    [TestCase(40.0, 20.0, TOL_UNITS.TOL_UNIT_PPM)]
    public void IonToleranceIsTakenInItsUnits(double wide, double narrow, TOL_UNITS units)
    {
      foreach (var tol in new[] { wide, narrow })
      {
        var engine = NewEngine(tol, units);
        using (var query = new DenovoQuery(1200.0, 1, engine))
        {
          Run(engine, query, 1000.0, 1000.0 + S + 0.03);
          Assert.That(engine.getNumberOfSolutions() > 0, Is.EqualTo(tol == wide), "tolerance " + tol);
        }
      }
    }
  }
}
