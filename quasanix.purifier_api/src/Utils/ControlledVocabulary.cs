using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using quasanix.purifier_api.errors;
using quasanix.msparser;
using PurifierApiExtensionMethods;
using System.Xml.Serialization;

namespace quasanix.purifier_api.Utils
{
    /*******************************************
    * IAdditionalDataSourceParameters
    *
    * Defines the objects which can be passed as a parameter to the addData(...)
    * method of IDataSource or its derivatives. Objects which implement this interface
    * can carry vital information that is otherwise at runtime.
    *
    *******************************************/
    internal class AdditionalDataSourceParametersImpl : IAdditionalDataSourceParameters
    {
        internal bool IsMSMS { get; set; }
        internal double PrecursorMZ { get; set; }
        internal int PrecursorCharge { get; set; }
        internal bool IsPositive { get; set; }
        internal bool IsProfile { get; set; }

        bool IAdditionalDataSourceParameters.IsMSMS()
        {
            return IsMSMS;
        }

        double IAdditionalDataSourceParameters.GetPrecursorMoverZ()
        {
            return PrecursorMZ;
        }

        int IAdditionalDataSourceParameters.GetPrecursorCharge()
        {
            return PrecursorCharge;
        }

        bool IAdditionalDataSourceParameters.IsPositive()
        {
            return IsPositive;
        }

        bool IAdditionalDataSourceParameters.IsProfile()
        {
            return IsProfile;
        }
    }


    /*************************************************
    * ControlledVocabulary
    *
    * This interface is intended to encapsulate a
    * Controlled Vocabulary accession Enum
    *
    * Assumptions:
    * - The Accession numbers are the corresponding integer values
    * - The cv lookup consists of values that are not contained in
    *   PSI-MS, but are related and necessary for XML 1.1 parsing
    *
    *
    * Implementation Caveats:
    * - not intended to be accessible to Client
    *
    *************************************************/
    public class ControlledVocabulary : IEnumerable<string>
    {
        private Dictionary<string, string> cv_;
        private List<string> accessions_;

        /****************************************************
        * Property
        *****************************************************/
        public string CVTitle { get; private set; }

        /******************************************************
        * Property
        *******************************************************/
        public int Count
        {
            get
            {
                // One constructor fills cv_ and the other accessions_, so exactly one of them is
                // ever used per instance.
                if (accessions_ != null)
                {
                    return accessions_.Count;
                }
                else
                {
                    return cv_ != null ? cv_.Keys.Count : 0;
                }
            }
        }

        /*********************************************************
        * [index:int] : accession:string
        *
        * NOTE:  setter is not implemented
        **********************************************************/
        public String this[int index]
        {
            get
            {
                if (0 <= index && index < Count)
                {
                    if (accessions_ != null)
                    {
                        return accessions_[index];
                    }
                    else
                    {
                        //Enforce order by accesion
                        List<String> keys = new List<string>(cv_.Keys);
                        // The sort is ordinal-free default string ordering, so "10" comes before
                        // "9".
                        keys.Sort();
                        return keys[index];
                    }
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /*************************************************************
        * <<constructor>> 
        *
        * Creates a new ControlledVocabulary from a dictionary of accession/discription pairs
        *
        **************************************************************/
        internal ControlledVocabulary(Dictionary<string, string> cv, string cvName)
        {
            if (cv != null)
            {
                // The input is copied, so later changes by the caller do not affect this
                // vocabulary.
                cv_ = new Dictionary<string, string>(cv);
            }
            else
            {
                cv_ = new Dictionary<string, string>();
            }

            // A null or blank name becomes an empty title.
            CVTitle = !cvName.IsNullOrWhiteSpace() ? cvName : "";
        }

        /*************************************************************
         * <<constructor>> 
         *
         * Creates a new ControlledVocabulary from an enumerable collection of accessions
         *
         **************************************************************/
        internal ControlledVocabulary(IEnumerable<string> accessions, string cvName)
        {
            if (accessions != null)
            {
                // Duplicates are dropped while the first-seen order is kept, and that order is the
                // order the indexer returns.
                accessions_ = new List<string>(accessions.Distinct().ToList());
            }
            else
            {
                accessions_ = new List<string>();
            }

            CVTitle = !cvName.IsNullOrWhiteSpace() ? cvName : "";
        }
        /*****************************************************
         * IndexOf(accession:string) : int
         *
         * Client accessor to return a numeric value for the relative
         * position of accession in the CV
         *
         * note: package private (or protected) visible to support sub classes
         * 
        *****************************************************/
        public int IndexOf(String accession)
        {
            // The membership check comes first, so accessions that are not in the vocabulary
            // return -1 without any scan.
            if (IsAccessionInCV(accession))
            {
                for (int i = 0, length = Count; i < length; ++i)
                {
                    if (this[i] == accession)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /*****************************************************
         * GetCVDescription(accession:string) : description:string
         *
         * returns the English description corresponding to the 
         * accession number.
         *
         * Exception
         * An exception (ERROR_CODE == ERR_UNKNOWN_CV_ACCESSION) is thrown if
         * accession is not found in CV
         *
        *****************************************************/
        public string GetCVDescription(string accession)
        {
            if (cv_ != null && cv_.ContainsKey(accession))
            {
                return cv_[accession];
            }
            else if (accessions_ != null && accessions_.Contains(accession))
            {
                // Accessions from a plain list carry no description, so known ones return an empty
                // string instead of throwing.
                return String.Empty;
            }
            else
            {
                throw ErrorCodes_e.ERR_UNKNOWN_CV_ACCESSION.GenerateException(accession, CVTitle);
            }
        }

        /*****************************************************
         * IsAccessionInCV(accession:string) : bool
         *
         * returns true if accession is found in CV
         *
        *
        *****************************************************/
        public bool IsAccessionInCV(string accession)
        {
            // cv_ is null for list-based vocabularies, so the check falls through to accessions_.
            return cv_ != null ? cv_.ContainsKey(accession) : accessions_ != null && accessions_.Contains(accession);
        }


        /*****************************************************
         * @param: description
         * @return: accession
        *
        *****************************************************/
        public IEnumerable<String> GetAccessionsForDescription(string description)
        {
            if (cv_ != null)
            {
                // The matching keys are sorted so the accessions come back in the same order the
                // indexer and enumerator use.
                var accessions = cv_.Keys.Where(key => cv_[key] == description).OrderBy(key => key).ToArray();
                foreach (string accession in accessions)
                {
                    yield return accession;
                }
            }
            else if (accessions_ != null && description.IsNullOrWhiteSpace())
            {
                foreach (var accession in accessions_)
                {
                    yield return accession;
                }
            }
        }



        /*****************************************************
         * GetEnumerator() : Enumarator<accession:string>
         *
         * Returns an Enumerator to interate over the keys in the CV
         *
        *****************************************************/
        public IEnumerator<string> GetEnumerator()
        {
            if (cv_ != null)
            {
                // Keys are sorted so enumeration follows the same order as the indexer.
                List<String> keys = new List<string>(cv_.Keys);
                keys.Sort();

                foreach (var key in keys)
                {
                    yield return key;
                }
            }
            else if (accessions_ != null)
            {
                foreach (var accession in accessions_)
                {
                    yield return accession;
                }
            }
        }

        /*****************************************************
         * GetEnumerator() : IEnumarator<accession:string>
         *
         ******************************************************/
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

}
