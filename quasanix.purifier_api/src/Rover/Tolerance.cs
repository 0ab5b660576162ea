namespace quasanix.purifier_api.Rover
{
   using System;
   using PurifierApiExtensionMethods;

   /// <summary>
   /// Implements a tolerance class.
   /// Can be used to hold a tolerance in units of percentage, Daltons or ppm
   /// Several methods are provided to determine if a difference falls within the tolerance
   /// </summary>
   public class Tolerance
   {
      /// <summary>
      /// TOLERANCE Enum
      /// </summary>
      public enum TOLERANCE { eTolPercent, eTolDalton, eTolPpm, eTolMmu, eTolUndef, 
 // The desktop program's names.
 PERCENT = eTolPercent, DALTONS = eTolDalton, TOL_DA = eTolDalton, TOL_MASS_DALTONS = eTolDalton,
 PPM = eTolPpm, TOL_PPM = eTolPpm, MMU = eTolMmu, TOL_MMU = eTolMmu, Infinite = eTolUndef};

      /// <summary>
      /// Value of the tolerance
      /// </summary>
      private double value_;

      /// <summary>
      /// eTolerance_  of the tolerance
      /// </summary>
      private TOLERANCE eTolerance_;

      /// <summary>
      /// Unit of the tolerance - disabled by default
      /// </summary>
      private string unit_;

      #region properties
      /// <summary>
      /// Gets or sets the value of the tolerance
      /// </summary>
      public double Value
      {
         // Holds a mass tolerance value together with its unit, and turns it into an absolute mass
         // window around a reference mass.
         get
         {
            return this.value_;
         }

         set
         {
            this.value_ = value;
         }
      }

      /// <summary>
      /// Gets or sets the unit of the tolerance - disabled by default
      /// </summary>
      public string Unit
      {
         get
         {
            return this.unit_;
         }

         set
         {
            // A unit string not recognised as Da, percent, mmu or ppm, including null, is stored
            // as empty and makes the type undefined.
            this.unit_ = value;
            if (this.Unit.EqualsIgnoreCase(PurifierApiExtensionMethods.GetToleranceUnitsStr(TOLERANCE.eTolDalton)))
            {
               this.eTolerance_ = TOLERANCE.eTolDalton;
            }
            else if (this.Unit.EqualsIgnoreCase(PurifierApiExtensionMethods.GetToleranceUnitsStr(TOLERANCE.eTolPercent)))
            {
               this.eTolerance_ = TOLERANCE.eTolPercent;
            }
            else if (this.Unit.EqualsIgnoreCase(PurifierApiExtensionMethods.GetToleranceUnitsStr(TOLERANCE.eTolMmu)))
            {
               this.eTolerance_ = TOLERANCE.eTolMmu;
            }
            else if (this.Unit.EqualsIgnoreCase(PurifierApiExtensionMethods.GetToleranceUnitsStr(TOLERANCE.eTolPpm)))
            {
               this.eTolerance_ = TOLERANCE.eTolPpm;
            }
            else
            {
               this.unit_ = string.Empty;
               this.eTolerance_ = TOLERANCE.eTolUndef;
            }
         }
      }
      #endregion

      #region Initialization
      /// <summary>
      /// Default constructor - initialize a Tolerance instance
      /// </summary>
      public Tolerance()
      {
         // An undefined type gives a zero-width window, so Check passes only on exact equality.
         this.eTolerance_ = TOLERANCE.eTolUndef;
         this.value_ = 0;
         this.unit_ = string.Empty;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Tolerance"/> class.
      /// Copy constructor
      /// </summary>
      /// <param name="oldTolerance">previous pTolerance instance</param>
      public Tolerance(Tolerance oldTolerance)
      {
         // The unit goes through the property setter, so the copy's type is derived from the unit
         // string again.
         this.Value = oldTolerance.Value;
         this.Unit = oldTolerance.Unit;
      }
      #endregion

      #region public methods

      /// <summary>
      /// Check if dVariable is within the tolerance applied to dFixed i.e. -
      /// (dFixed - tolerance) &gt;= dVariable &lt;= (dFixed + tolerance)
      /// </summary>
      /// <param name="dFixed">The value to which the tolerance will be applied</param>
      /// <param name="dVariable">A value within the tolerance applied to the dFixed parameter</param>
      /// <returns><c>true</c> if dVariable is within the tolerance applied to dFixed</returns>
      public bool Check(double dFixed, double dVariable)
      {
         double dMassDelta = this.calculateMassDelta(dFixed);
         // The window is measured from dFixed, so with relative units the reference value decides
         // the width. Swapping the arguments can change the result.
         return (Math.Abs(dFixed - dVariable) <= dMassDelta);
      }

      /// <summary>
      /// Gets the maximum mass of the tolerance for the specified mass
      /// </summary>
      /// <param name="dMass">THe calculated mass</param>
      /// <returns>the maximum value of the tolerance i.e. dMass + tolerance</returns>
      public double Max(double dMass)
      {
         return (dMass + this.calculateMassDelta(dMass));
      }

      /// <summary>
      /// Gets the minimum mass of the tolerance for the specified mass
      /// </summary>
      /// <param name="dMass">THe calculated mass</param>
      /// <returns>the minimum value of the tolerance i.e. dMass - tolerance</returns>
      public double Min(double dMass)
      {
         return (dMass - this.calculateMassDelta(dMass));
      }

      /// <summary>
      /// Gets the eTolerance_ Tolerance Unit
      /// </summary>
      /// <returns>Returns the Tolerance Unit</returns>
      public TOLERANCE GetToleranceUnits()
      {
         return this.eTolerance_;
      }

      /// <summary>
      /// Sets the eTolerance_ Tolerance Unit
      /// </summary>
      /// <param name="units">Returns the Tolerance Unit</param>
      public void SetToleranceUnits(TOLERANCE units)
      {
         if (this.eTolerance_ != units)
         {
            // The unit is reassigned only on a change, so passing the undefined type clears the
            // unit through the setter's fallback.
            this.Unit = PurifierApiExtensionMethods.GetToleranceUnitsStr(units);
         }
      }

      /// <summary>
      /// Convert an error figure from absolute units  to that of the tolerance type
      /// </summary>
      /// <param name="error">absolute error figure</param>
      /// <param name="scale">appropriate scale (natural log)</param>
      /// <returns>error converted to that of the pTolerance type</returns>
      public double Err2Tol(double error, double scale)
      {
         double dRet = 0;

         switch (this.eTolerance_)
         {
            case TOLERANCE.eTolDalton: dRet = error; break; // mass tolerance is in Daltons.
            case TOLERANCE.eTolMmu: dRet = error * 1000.0; break; // mass tolerance is in mmu.
            // For relative units, this is the inverse of calculateMassDelta. For example, an error
            // of 0.002 at a scale of 1000 is 2 ppm. A scale of zero divides by zero.
            case TOLERANCE.eTolPercent: dRet = (error * 100.0) / Math.Abs(scale); break; // mass tolerance is in percent.
            case TOLERANCE.eTolPpm: dRet = (error * 1000000.0) / Math.Abs(scale); break; // mass tolerance is in ppm.
         }

         // An undefined type returns 0.
         return dRet;
      }
      #endregion

      /// <summary>
      /// Calculates the tolerance delta depending on the tolerance Type
      /// </summary>
      /// <param name="dFixed">The reference mass</param>
      /// <returns>The Mass delta</returns>
      private double calculateMassDelta(double dFixed)
      {
         double dMassDelta = 0;

         switch (this.eTolerance_)
         {
            case TOLERANCE.eTolDalton: // mass tolerance is in Daltons.
               dMassDelta = this.Value;
               break;

            case TOLERANCE.eTolMmu: // mass tolerance is in mmu.
               // For example, 5 mmu is 0.005 Da.
               dMassDelta = this.Value / 1000.0;
               break;

            case TOLERANCE.eTolPercent: // mass tolerance is in percent.
               // For example, 0.1% at 1000 Da is 1 Da.
               dMassDelta = dFixed * this.Value / 100.0;
               break;

            case TOLERANCE.eTolPpm: // mass tolerance is in parts per million.
               // For example, 10 ppm at 1500 Da is 0.015 Da. A negative dFixed gives a negative
               // delta, so Check would fail.
               dMassDelta = dFixed * this.Value / 1e6;
               break;

            case TOLERANCE.eTolUndef:
               break;
         }

         return dMassDelta;
      }
   }
}
