/*
 * Holds an ordered run of PurifierSequence pieces between a start mass and an end mass, and
 * renders that run as text. Pieces are added or removed at either end, and Tag joins their
 * Sequence strings between the two masses in one of three forms: a tag(...) or etag(...) form, a
 * bare comma form for MGF, or the sequence alone. ToMFGQueryTag wraps the sequence-only form with
 * charge-converted masses. ErrorTag is not stored here but read from and written to the wrapped
 * ms_sequencetag, and the property setters raise PropertyChanged only when a value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using quasanix.purifier_api.Sequence;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using PurifierApiExtensionMethods;
using System.Linq;

namespace quasanix.purifier_api.sequencetags
{
    public class PurifierSequenceTag : INotifyPropertyChanged
    {
        private double startMass_;
        private double endMass_;
        /// <summary>
        /// Defaults to 1 so that ToMFGQueryTag has a nonzero charge to take its sign from.
        /// </summary>
        private int fragmentCharge_ = 1;

        /// <summary>
        /// Ordered left to right; Tag concatenates the pieces in this order, and AddLeft and
        /// RemoveLeft work on index 0.
        /// </summary>
        private List<PurifierSequence> sequences_;
        private ms_sequencetag projectTag_;

        public double StartMass 
        { 
            get { return startMass_; }
            internal set
            {
                // Exact double comparison: any difference, however small, replaces the value and
                // raises the event.
                if (startMass_ != value)
                {
                    startMass_ = value;
                    RaisePropertyChanged("StartMass");
                }
            }
        }

        public double EndMass
        {
            get { return endMass_; }
            internal set
            {
                if (endMass_ != value)
                {
                    endMass_ = value;
                    RaisePropertyChanged("EndMass");
                }
            }
        }

        public bool ErrorTag
        {
            // The flag lives on the shared ms_sequencetag, so a change made here is seen by every
            // holder of that object.
            get { return ProjectTag.ErrorTag; }
            set
            {
                if (ProjectTag.ErrorTag != value)
                {
                    ProjectTag.ErrorTag = value;
                    RaisePropertyChanged("ErrorTag");
                }
            }
        }

        public int FragmentCharge
        {
            get { return fragmentCharge_; }
            internal set
            {
                if (fragmentCharge_ != value)
                {
                    fragmentCharge_ = value;
                    RaisePropertyChanged("FragmentCharge");
                }
            }
        }

        public int Count
        {
            get { return sequences_.Count; }
        }

        public string SequenceTag
        {
            get { return Tag(false, false); }
        }

        public string MGFTag
        {
            get { return Tag(true, false); }
        }

        public ms_sequencetag ProjectTag
        {
            get { return projectTag_; }
        }

        public PurifierSequenceTag(ms_sequencetag tag)
        {
            projectTag_ = tag;
            sequences_ = new List<PurifierSequence>();
        }

        /// <summary>
        /// Overwrites this tag with the source's state; a null source leaves it unchanged. The
        /// copied pieces are the same objects as in the source, appended in the same order.
        /// </summary>
        public void Copy(PurifierSequenceTag source)
        {
            if (source == null)
            {
                return;
            }
            sequences_.Clear();
            // The field is assigned directly, so no PropertyChanged is raised for ProjectTag.
            // Because it is set before ErrorTag, the following ErrorTag assignment compares
            // against the now shared tag and finds no change.
            this.projectTag_ = source.ProjectTag;
            this.StartMass = source.StartMass;
            this.EndMass = source.EndMass;
            this.ErrorTag = source.ErrorTag;
            this.FragmentCharge = source.FragmentCharge;
            for (int i = 0; i < source.Count; ++i )
                this.AddRight(source[i]);
        }

        public bool AddLeft(PurifierSequence seq)
        {
            if (seq != null)
            {
                sequences_.Insert(0, seq);
                return true;
            }
            return false;
        }

        public bool AddRight(PurifierSequence seq)
        {
            if (seq != null)
            {
                sequences_.Add(seq);
                return true;
            }
            return false;
        }

        public bool RemoveLeft()
        {
            // The Count check keeps PopFront from being called on an empty list, and the result is
            // true only if the removed entry was non-null.
            return sequences_.Count > 0 && sequences_.PopFront() != null;
        }

        public bool RemoveRight()
        {
            return sequences_.Count > 0 && sequences_.PopBack() != null;
        }

        /// <summary>
        /// Take StartMass 100.5, pieces "PE" and "P", and EndMass 200: the default form is
        /// "tag(100.500,PEP,200.000)", or "etag(" when ErrorTag is set; mgfTag gives
        /// "100.500,PEP,200.000"; sequenceOnly gives "PEP" and ignores mgfTag. Invariant culture
        /// keeps a period as the decimal separator, so it cannot clash with the comma delimiters.
        /// </summary>
        private string Tag(bool mgfTag, bool sequenceOnly)
        {
            StringBuilder builder = new StringBuilder();
            if (!sequenceOnly)
            {
                if (!mgfTag)
                {
                    builder.Append(ErrorTag ? "etag(" : "tag(");
                }
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0:F3},", StartMass);
            }
            foreach (PurifierSequence seq in sequences_)
            {
                builder.Append(seq.Sequence);
            }
            if (!sequenceOnly)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ",{0:F3}", EndMass);
                if (!mgfTag)
                {
                    builder.Append(")");
                }
            }
            return builder.ToString();
        }

        public string ToMFGQueryTag()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(ErrorTag ? "ETAG=" : "TAG=");
            // A charge of -2 gives sign -1 and a charge of 3 gives sign 1; a charge of 0 makes
            // this integer division throw DivideByZeroException.
            int sign = this.FragmentCharge / Math.Abs(this.FragmentCharge);
            builder.AppendFormat(
                CultureInfo.InvariantCulture,
                "{0:F3},",
                CalcMass.Convert2Charge(StartMass, this.FragmentCharge, sign));
            // Only the joined sequences are taken from Tag, because the masses around them are
            // written here after charge conversion.
            builder.Append(Tag(true, true));
            builder.AppendFormat(
                CultureInfo.InvariantCulture,
                ",{0:F3}",
                CalcMass.Convert2Charge(EndMass, this.FragmentCharge, sign));
            return builder.ToString();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string property)
        {
            // The event is null when nothing has subscribed, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        public PurifierSequence this[int index]
        {
            get { return sequences_[index]; }
        }
    }
}
