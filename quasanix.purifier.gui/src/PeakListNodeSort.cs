/*
 * Orders peak-list tree nodes in three ways. One sorts by precursor m/z and then by first
 * precursor charge, one by the Id of Scans[1] and then by PrecursorIndex, and one by MdroPeakList
 * precursor m/z times the absolute first charge. Each sorter offers its keys twice: as an
 * IComparer over tree nodes and as a LINQ Order over peak-list nodes. The comparers return 0 for a
 * pair that isn't two PeakListTreePeakListNode objects or whose keys throw, while Order lets such
 * exceptions surface when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.purifier.gui.Trees;

namespace quasanix.purifier.gui
{
  /// <summary>
  /// Base for sorters that return peak-list nodes in a new order without changing the input
  /// sequence.
  /// </summary>
  abstract class PeakListNodeSorter
  {
    public abstract IEnumerable<PeakListTreePeakListNode> Order(IEnumerable<PeakListTreePeakListNode> nodes);
  }

  class IncreasingMoverZSort : PeakListNodeSorter, IComparer<IPurifierTreeNode>
  {
    public int Compare(IPurifierTreeNode x, IPurifierTreeNode y)
    {
      if (x is PeakListTreePeakListNode && y is PeakListTreePeakListNode)
      {
        try
        {
          PeakListTreePeakListNode node1 = x as PeakListTreePeakListNode;
          PeakListTreePeakListNode node2 = y as PeakListTreePeakListNode;
          var moverz1 = node1.PeakList.PrecursorMZRatio;
          var moverz2 = node2.PeakList.PrecursorMZRatio;
          // Lower m/z sorts first; for example, 400.2 against 512.7 gives -1.
          if (moverz2 > moverz1)
            return -1;
          if (moverz1 > moverz2)
            return 1;
          // Ties on m/z fall back to the first charge; an empty charge list throws and is caught,
          // so the pair counts as equal.
          if (node1.PrecursorChargeList[0] > node2.PrecursorChargeList[0])
            return 1;
          if (node2.PrecursorChargeList[0] > node1.PrecursorChargeList[0])
            return -1;
        }
        catch (Exception)
        {
          return 0;
        }
      }
      return 0;
    }

    public override IEnumerable<PeakListTreePeakListNode> Order(IEnumerable<PeakListTreePeakListNode> nodes)
    {
      // Same keys as Compare, but OrderBy is stable, so nodes with equal keys keep their input
      // order, and nothing is sorted until the result is enumerated.
      return nodes.OrderBy(n => n.PeakList.PrecursorMZRatio).ThenBy(n => n.PrecursorChargeList[0]);
    }
  }

  class IncreasingScanIdSort : PeakListNodeSorter, IComparer<IPurifierTreeNode>
  {
    public int Compare(IPurifierTreeNode x, IPurifierTreeNode y)
    {
      if (x is PeakListTreePeakListNode && y is PeakListTreePeakListNode)
      {
        try
        {
          PeakListTreePeakListNode node1 = x as PeakListTreePeakListNode;
          PeakListTreePeakListNode node2 = y as PeakListTreePeakListNode;
          // The key is the scan at index 1; a list with fewer than two scans makes the pair
          // compare equal.
          var id1 = node1.PeakList.Scans[1].Id;
          var id2 = node2.PeakList.Scans[1].Id;
          if (id2 > id1)
            return -1;
          if (id1 > id2)
            return 1;
          if (node1.PrecursorIndex > node2.PrecursorIndex)
            return 1;
          if (node2.PrecursorIndex > node1.PrecursorIndex)
            return -1;
        }
        catch (Exception)
        {
          return 0;
        }
      }
      return 0;
    }

    public override IEnumerable<PeakListTreePeakListNode> Order(IEnumerable<PeakListTreePeakListNode> nodes)
    {
      return nodes.OrderBy(n => n.PeakList.Scans[1].Id).ThenBy(n => n.PrecursorIndex);
    }
  }

  class IncreasingMrSort : PeakListNodeSorter, IComparer<IPurifierTreeNode>
  {
    public int Compare(IPurifierTreeNode x, IPurifierTreeNode y)
    {
      if (x is PeakListTreePeakListNode && y is PeakListTreePeakListNode)
      {
        try
        {
          PeakListTreePeakListNode node1 = x as PeakListTreePeakListNode;
          PeakListTreePeakListNode node2 = y as PeakListTreePeakListNode;
          // For m/z 500.5 and charge -2 the key is 500.5 × 2 = 1001.0; dropping the sign makes
          // negative and positive charges rank alike.
          var mr1 = node1.PeakList.MdroPeakList.PrecursorMZRatio * Math.Abs(node1.PrecursorChargeList[0]);
          var mr2 = node2.PeakList.MdroPeakList.PrecursorMZRatio * Math.Abs(node2.PrecursorChargeList[0]);
          if (mr2 > mr1)
            return -1;
          if (mr1 > mr2)
            return 1;
          // There is no tie-break here, unlike the other two sorters, so equal keys stay equal.
          return 0;
        }
        catch (Exception)
        {
          return 0;
        }
      }
      return 0;
    }

    public override IEnumerable<PeakListTreePeakListNode> Order(IEnumerable<PeakListTreePeakListNode> nodes)
    {
      return nodes.OrderBy(n => n.PeakList.MdroPeakList.PrecursorMZRatio * Math.Abs(n.PrecursorChargeList[0]));
    }
  }
}
