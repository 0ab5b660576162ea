/*
 * Collects the de novo solutions found for one peak list and exposes them as an enumerable, with
 * summaries derived on demand. Solutions are added internally, either ready-built or from raw
 * fields. The string overload parses the numbers first and then builds the solution with this
 * collection's peak list id. Charges and SolutionEnzymeTypes scan every solution each time they
 * are read. Only IsDelete raises PropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.denovo
{
  public class ms_denovo_solutions : IEnumerable<ms_denovo_solution>, INotifyPropertyChanged
  {
    public enum EnzymeTypesPresent_e
    {
      NO_ENZYME = 0,
      ENZYME = 1,
      SPECIFIC_NON_SPECIFIC = 2,
      /// <summary>
      /// The aliases share values with the names above, so No equals NO_ENZYME, Yes equals ENZYME
      /// and Yes_and_No equals SPECIFIC_NON_SPECIFIC.
      /// </summary>
      No = NO_ENZYME, Yes = ENZYME, Yes_and_No = SPECIFIC_NON_SPECIFIC
    }
    
    private bool delete_;
    public bool IsDelete
    {
      get { return delete_; }

      set
      {
        // Because of this check, setting the same value twice raises PropertyChanged only once.
        if (delete_ != value)
        {
          delete_ = value;
          RaisePropertyChanged("IsDelete");
        }
      }
    }

    private List<ms_denovo_solution> solutions_ = null;
    private int peakListId_ = -1;
    public int[] Charges
    {
      get
      {
        // Rebuilt on every read as distinct charges sorted ascending: solutions with charges 3, 2,
        // 3 yield [2, 3], and an empty collection yields an empty array.
        List<int> charges = new List<int>();
        foreach (var solution in solutions_)
        {
          if (!charges.Contains(solution.GetCharge()))
          {
            charges.Add(solution.GetCharge());
          }
        }
        charges.Sort();
        return charges.ToArray();
      }
    }

    public EnzymeTypesPresent_e SolutionEnzymeTypes
    {
      get
      {
        // The loop stops once both kinds have been seen. Solutions whose enzyme value matches
        // neither kind are ignored, so an empty collection, or one holding only such solutions,
        // reports NO_ENZYME.
        bool nonEnzyme = false, enzyme = false;
        foreach (var solution in solutions_)
        {
          if (!enzyme && solution.GetEnzyme() == (int)ms_denovo_solution.Enzyme.ENZYME)
          {
            enzyme = true;
          }
          else if (!nonEnzyme && solution.GetEnzyme() == (int)ms_denovo_solution.Enzyme.NON_ENZYME)
          {
            nonEnzyme = true;
          }
          if (enzyme && nonEnzyme)
            break;
        }

        if (nonEnzyme && enzyme)
          return EnzymeTypesPresent_e.SPECIFIC_NON_SPECIFIC;
        else if (!enzyme)
          return EnzymeTypesPresent_e.NO_ENZYME;
        else
          return EnzymeTypesPresent_e.ENZYME;
      }
    }

    private double? precursor_ = null;
    public double? PrecursorMass
    {
      get
      {
        return precursor_;
      }
    }

    public ms_denovo_solution this[int index]
    {
      get { return solutions_[index]; }
      internal set { solutions_[index] = value; }
    }

    public ms_denovo_solutions(int peakListId, double? precursorMass = null)
    {
      peakListId_ = peakListId;
      solutions_ = new List<ms_denovo_solution>();
      precursor_ = precursorMass;
    }

    public int GetPeakListId()
    {
      return peakListId_;
    }

    internal void AddSolution(ms_denovo_solution solution)
    {
      solutions_.Add(solution);
    }

    internal void AddSolution(int charge, string allTags, int score, int enzyme, string shortSeq, string fullSeq, string denovoSpec, int nTerm, int cTerm, bool eTag)
    {
      // The new solution takes this collection's peak list id, not one supplied by the caller.
      solutions_.Add(new ms_denovo_solution(GetPeakListId(), charge, allTags,
                                                score, enzyme, shortSeq,
                                                fullSeq, denovoSpec,
                                                nTerm, cTerm, eTag));
    }

    internal void AddSolution(string charge, string allTags, string score, string enzyme, string shortSeq, string fullSeq, string denovoSpec, string nTerm, string cTerm, string eTag)
    {
      // A string that fails to parse leaves its value at 0. nTerm and cTerm pass 1 to ToInt, and
      // eTag is converted through MSUtils.GetBooleanValue.
      int chg, scoreInt, enzymeInt;
      Int32.TryParse(charge, out chg);
      Int32.TryParse(score, out scoreInt);
      Int32.TryParse(enzyme, out enzymeInt);
      solutions_.Add(new ms_denovo_solution(GetPeakListId(), chg, allTags,
                                                scoreInt, enzymeInt, shortSeq,
                                                fullSeq, denovoSpec,
                                                nTerm.ToInt(1), cTerm.ToInt(1),
                                                internalclasses.MSUtils.GetBooleanValue(eTag)));
    }

    public int GetNumberOfSolutions()
    {
      return solutions_.Count;
    }

    public IEnumerator<ms_denovo_solution> GetEnumerator()
    {
      return solutions_.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return solutions_.GetEnumerator();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    
    private void RaisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
  }
}
