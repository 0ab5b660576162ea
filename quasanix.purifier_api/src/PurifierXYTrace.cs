using mdroapi;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;

namespace quasanix.purifier_api
{
    /// <summary>
    /// A list of (x, y) points. Before any Init it reports a count of 0 and enumerates as empty.
    /// </summary>
    public class PurifierXYTrace : IEnumerable<Tuple<double, double>>
    {
        private bool init_;
        private List<Tuple<double, double>> data_;

        public int Count
        {
            get
            {
                return init_ ? data_.Count : 0;
            }
        }


        /// <summary>
        /// The normalised intensity is the sum of ((In)^2)
        /// </summary>
        public double? SumSquare { get; private set; }


        /// <summary>
        /// The offset removed from the x values
        /// </summary>
        private double? Offset { get; set; }

        public PurifierXYTrace()
        {
            init_ = false;
        }

        /// <summary>
        /// Initialises the list to the specified size. Each point is defaulted to (0,0)
        /// </summary>
        public void Init(int size)
        {
            if (data_ != null)
            {
                data_.Clear();
            }
            else
            {
                data_ = new List<Tuple<double, double>>();
            }
            SumSquare = null;
            Offset = null;

            if (size >= 0)
            {
                Tuple<double, double> xy = new Tuple<double, double>(0, 0);
                for (int i = 0; i < size; i++)
                {
                    // Every slot holds the same immutable (0,0) tuple, which is fine because SetXY
                    // swaps in a new tuple and never edits one in place.
                    data_.Add(xy);
                }
                init_ = true;
            }
            else throw new ArgumentOutOfRangeException("size");
        }

        /// <summary>
        /// Initialises from an IXYTrace and optionally the offset to remove from all x values and if the y should be normalised.
        /// </summary>
        public void Init(IXYTrace xy, double offset = 0.00000000, bool normalise = false)
        {
            Init(xy.ToEnumerable(), offset, normalise);
        }

        /// <summary>
        /// Initialises from a sequence of xy points, optionally removing an offset from the x values and normalising the y values.
        /// </summary>
        public void Init(IEnumerable<Tuple<double, double>> xy, double offset = 0.00000000,
            bool normalise = false)
        {
            if (data_ != null)
            {
                data_.Clear();
            }
            else
            {
                data_ = new List<Tuple<double, double>>();
            }
            SumSquare = null;
            Offset = offset;

            foreach (Tuple<double, double> d in xy)
            {
                // With an offset of zero the input tuples are added as they are; otherwise x
                // becomes x minus offset, for example 105.0 with an offset of 5 gives 100.0.
                if (offset == 0.00000000)
                {
                    data_.Add(d);
                }
                else
                {
                    data_.Add(new Tuple<double, double>(d.Item1 - offset, d.Item2));
                }
            }

            init_ = true;
            if (normalise)
            {
                this.normalise();
            }
        }

        private double gradient(double x1, double y1, double x2, double y2)
        {
            return (y2 - y1) / (x2 - x1);
        }

        private double yIntercept(double gradient, double x, double y)
        {
            return y - (gradient * x);
        }

        private double xIntercept(double gradient, double yIntercept)
        {
            return -1 * yIntercept / gradient;
        }

        /// <summary>
        /// Normalises the Yn to 1.0 replacing the original Yn.
        /// </summary>
        private void normalise()
        {
            // The trapezoid rule assumes the points are sorted by x. For example, points
            // (0,0),(1,2),(2,0) give an area of 2, so the y values become 0,1,0 and SumSquare is
            // 1.
            double area_under_curve = 0.00000;
            for (int i = 1; i < Count; i++)
            {
                area_under_curve += ((data_[i].Item1 - data_[i - 1].Item1) * (data_[i].Item2 + data_[i - 1].Item2)) / 2.0;
            }

            double sumSquare = 0.00000;
            for (int i = 0; i < Count; i++)
            {
                // If the area is zero, such as with one point or all y values at 0, the division
                // produces Infinity or NaN.
                data_[i] = new Tuple<double, double>(data_[i].Item1, data_[i].Item2 / area_under_curve);
                sumSquare += Math.Pow(data_[i].Item2, 2);
            }
            SumSquare = sumSquare;
        }

        /// <summary>
        /// Obtains the xy data at the specified point.
        /// </summary>
        public void GetXY(int index, out double xVal, out double yVal)
        {
            // The out values are assigned before the range check because C# requires out
            // parameters to be set before the method throws or returns.
            xVal = 0.00000;
            yVal = 0.00000;
            if (index >= 0 && index < Count)
            {
                xVal = data_[index].Item1;
                yVal = data_[index].Item2;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets the xy data at the specified point.
        /// </summary>
        public void SetXY(int index, double xVal, double yVal)
        {
            if (index >= 0 && index < Count)
            {
                data_[index] = new Tuple<double, double>(xVal, yVal);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public IEnumerator<Tuple<double, double>> GetEnumerator()
        {
            return DoGetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return DoGetEnumerator();
        }

        private IEnumerator<Tuple<double, double>> DoGetEnumerator()
        {
            if (init_)
            {
                foreach (Tuple<double, double> xy in data_)
                {
                    yield return xy;
                }
            }
        }

      
    }
}
