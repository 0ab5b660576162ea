using System;
using System.ComponentModel;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Utilities
{
    /// <summary>
    /// A short text kept in a named block of shared memory, so that one running copy of the
    /// program can hand a text (the file to open) to another copy in the same session.
    /// The block holds a change counter, the text length in chars and the UTF-16 text.
    /// </summary>
    public class MemoryMappedText : IDisposable
    {
        private const int CounterOffset = 0;
        private const int LengthOffset = 4;
        private const int TextOffset = 8;

        private readonly object lock_ = new object();
        private MemoryMappedFile file_;
        private MemoryMappedViewAccessor view_;
        private readonly long capacity_;

        /// <summary>
        /// Collects the error if the shared memory could not be opened.
        /// </summary>
        public ErrorHandler ErrorHander { get; private set; }

        /// <summary>
        /// Whether the shared memory is open.
        /// </summary>
        public bool IsValid { get { return view_ != null; } }

        public MemoryMappedText(string name, long capacity)
        {
            capacity_ = capacity;
            ErrorHander = ErrorHandlerHelper.CreateErrorHandler();
            try
            {
                file_ = MemoryMappedFile.CreateOrOpen(name, capacity);
                view_ = file_.CreateViewAccessor(0, capacity);
            }
            catch (Exception ex)
            {
                var purifierException = ex.ToPurifierException();
                ErrorHander.addError(purifierException.ErrorCode, purifierException.Message);
                view_ = null;
            }
        }

        /// <summary>
        /// The shared text; a text longer than the block holds is cut to fit.
        /// </summary>
        public virtual string Text
        {
            get
            {
                if (!IsValid) return string.Empty;
                lock (lock_)
                {
                    int length = Math.Max(0, Math.Min(view_.ReadInt32(LengthOffset), MaxLength));
                    char[] chars = new char[length];
                    view_.ReadArray(TextOffset, chars, 0, length);
                    return new string(chars);
                }
            }
            set
            {
                if (!IsValid) return;
                lock (lock_)
                {
                    string text = value ?? string.Empty;
                    if (text.Length > MaxLength) text = text.Substring(0, MaxLength);
                    char[] chars = text.ToCharArray();
                    view_.WriteArray(TextOffset, chars, 0, chars.Length);
                    view_.Write(LengthOffset, chars.Length);
                    view_.Write(CounterOffset, view_.ReadInt32(CounterOffset) + 1);
                }
            }
        }

        /// <summary>
        /// The number of writes made to the text by any copy.
        /// </summary>
        protected int ChangeCount
        {
            get { return IsValid ? view_.ReadInt32(CounterOffset) : 0; }
        }

        private int MaxLength { get { return (int)((capacity_ - TextOffset) / sizeof(char)); } }

        public virtual void Dispose()
        {
            if (view_ != null)
            {
                view_.Dispose();
                view_ = null;
            }
            if (file_ != null)
            {
                file_.Dispose();
                file_ = null;
            }
        }
    }

    /// <summary>
    /// A MemoryMappedText that watches the shared text and raises PropertyChanged ("Text") on the
    /// creating thread's context when another copy writes it.
    /// </summary>
    public class ObservableMemoryMappedText : MemoryMappedText, INotifyPropertyChanged
    {
        private readonly SynchronizationContext context_;
        private Timer timer_;
        private int lastChangeCount_;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableMemoryMappedText(string name, long capacity) : base(name, capacity)
        {
            context_ = SynchronizationContext.Current;
            lastChangeCount_ = ChangeCount;
            if (IsValid)
            {
                timer_ = new Timer(poll, null, 250, 250);
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // This copy's own writes are not reported back to it.
                lastChangeCount_ = ChangeCount;
            }
        }

        private void poll(object state)
        {
            int count = ChangeCount;
            if (count == lastChangeCount_) return;
            lastChangeCount_ = count;

            SendOrPostCallback raise = s => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            if (context_ != null) context_.Post(raise, null);
            else raise(null);
        }

        public override void Dispose()
        {
            if (timer_ != null)
            {
                timer_.Dispose();
                timer_ = null;
            }
            base.Dispose();
        }
    }
}
