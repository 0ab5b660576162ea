using System;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Conversions between mass/charge values and relative masses
    /// </summary>
    public static class CalcMass
    {
        public static double CalcRelMassFromMZ(double mz, int charge)
        {
            double z = charge;
            // Negative ions add a proton mass back, positive ones remove it; a charge of zero
            // gives a mass of zero.
            if (charge < 0)
                return (mz + (double)1.00727641) * (-z);
            else
                return (mz - (double)1.00727641) * z;
        }

        public static double CalcMzFromRelMass(double mr, int charge)
        {
            double z = charge;
            if (charge < 0)
                return mr / -z - (double)1.00727641;
            else
                return mr / z + (double)1.00727641;
        }

        /// Convert mass/charge value to new charge.
        /// Params: 
        ///   mz - mass/charge value
        ///   fromCharge - value for charge state currently assigned
        ///   toCharge - new charge state to convert mz value
        public static double Convert2Charge(double mz, int fromCharge, int toCharge)
        {
            // Goes through the neutral mass, so m/z 500.5 at charge 2 gives about 998.99, which at
            // charge 1 is about 1000.0.
            double relMass = CalcRelMassFromMZ(mz, fromCharge);
            return CalcMzFromRelMass(relMass, toCharge);
        }

    }
}
