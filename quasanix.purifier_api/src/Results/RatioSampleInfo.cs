/*
 * Holds the naming details for one ratio: a fixed ratio name plus sample, replicate and display
 * names. Each of those three setters replaces commas and double quotes with spaces whenever it is
 * given a new value that is not blank.
 */
using quasanix.msquantlib;
using PurifierApiExtensionMethods;
using System;

namespace quasanix.purifier_api.Results
{
  public class RatioSampleInfo
  {
    private string sampleName_;
    private string replicateName_;
    private string ratioDisplayName_;

    public string RatioName { get; private set; }

    /// <summary>
    /// For example, "A,B\"1" is stored as "A B 1". Assigning the value already held changes
    /// nothing.
    /// </summary>
    public string SampleName { get { return sampleName_; } set { if (sampleName_ != value) { sampleName_ = value; if (!sampleName_.IsNullOrWhiteSpace()) { sampleName_ = sampleName_.Replace(',', ' ').Replace('"', ' '); } } } }
    public string ReplicateName { get { return replicateName_; } set { if (replicateName_ != value) { replicateName_ = value; 
          if (!replicateName_.IsNullOrWhiteSpace()) { replicateName_ = replicateName_.Replace(',', ' ').Replace('"', ' '); 
          } } } }
    public string RatioDisplayName { get { return ratioDisplayName_; } set { if (ratioDisplayName_ != value) { ratioDisplayName_ = value; if (!ratioDisplayName_.IsNullOrWhiteSpace()) { ratioDisplayName_ = ratioDisplayName_.Replace(',', ' ').Replace('"', ' '); } } } }
        
    public RatioSampleInfo(string ratioName)
    {
      RatioName = ratioName;
      // The display name starts as the ratio name but goes through the character replacement, so
      // any commas or quotes in RatioName survive only in RatioName.
      RatioDisplayName = ratioName;
    }

    /// <summary>
    /// Unlike the one-argument constructor, this one fills the sample and replicate names, which
    /// stay unset there.
    /// </summary>
    public RatioSampleInfo(string ratioName, string sampleName, string replicateName, string ratioDisplayName)
    {
      RatioName = ratioName;
      SampleName = sampleName;
      ReplicateName = replicateName;
      RatioDisplayName = ratioDisplayName;
    }
  }
}
