/*
 * Wraps one de novo tag, URL-unescaping it by default, and formats it as a TAG= or ETAG= query
 * entry.
 */
using System;

namespace quasanix.purifier_api.denovo
{
  public class ms_denovo_tag
  {
    private string tag_;
    
    public string Tag
    {
      get { return tag_; }
    }

    internal ms_denovo_tag(string tag, bool escaped = true)
    {
      // Null or blank input throws before any unescaping.
      if (string.IsNullOrWhiteSpace(tag))
        throw new ArgumentNullException("Tag");

      if (escaped)
        tag_ = Uri.UnescapeDataString(tag);
      else
        tag_ = tag;
    }

    public string ToQueryTag(bool etag)
    {
      return string.Format("{0}={1}", (etag ? "ETAG" : "TAG"), Tag);
    }
  }
}
