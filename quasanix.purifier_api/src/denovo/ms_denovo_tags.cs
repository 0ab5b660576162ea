/*
 * Holds the de novo tags of one peak list. The string constructor unescapes the whole list once,
 * splits it on '#' and skips blank pieces, and ms_denovo_tag unescapes each piece again.
 * "AB%2523#CD" therefore gives the tags "AB#" and "CD".
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace quasanix.purifier_api.denovo
{
  public class ms_denovo_tags : IEnumerable<ms_denovo_tag>
  {
    private List<ms_denovo_tag> tags_;
    private int peakListId_;
    public int PeakListId
    {
      get { return peakListId_; }
    }

    public int Count
    {
      get
      {
        return tags_.Count;
      }
    }

    public ms_denovo_tag this[int index]
    {
      get { return tags_[index]; }
      internal set { tags_[index] = value; }
    }

    public ms_denovo_tags(int peakListId, string allTags)
    {
      peakListId_ = peakListId;
      tags_ = new List<ms_denovo_tag>();
      foreach (var tag in Uri.UnescapeDataString(allTags).Split(new char[] { '#' }))
      {
        if (!string.IsNullOrWhiteSpace(tag))
        {
          tags_.Add(new ms_denovo_tag(tag));
        }
      }
    }

    public ms_denovo_tags(int peakListId)
    {
      peakListId_ = peakListId;
      tags_ = new List<ms_denovo_tag>();
    }

    public bool Add(ms_denovo_tag tag)
    {
      // ms_denovo_tag does not override Equals, so Contains compares references. A new object with
      // the same text is still added; only re-adding the same instance returns false.
      if (tags_.Contains(tag))
        return false;

      tags_.Add(tag);
      return true;
    }

    public IEnumerator<ms_denovo_tag> GetEnumerator()
    {
      return tags_.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return tags_.GetEnumerator();
    }
  }
}
