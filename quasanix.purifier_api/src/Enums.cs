/*
 * Declares the enumerations the API uses for dissociation methods, mass types, search form field
 * names, search priorities, time units and instrument vendors. Most members carry an EnumAltVal
 * attribute with a display label. Some of these attributes add a longer description or an
 * abbreviation. The search field names and vendors rely on the member names alone. Several enums
 * give one value more than one name, so converting a number back to a name may not return the name
 * that was stored.
 */
using quasanix.msparser;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Defines dissociation types, supports adding available MS/MS dissociation methods in the GUI module.
    /// </summary>
    public enum MSCVDissociationTypes_e
    {
        /// <summary>
        /// noDissociationValue and unknownDissociation both equal 0, so a stored or parsed 0 cannot
        /// say which was meant, and either name may come back when the value is turned into text.
        /// </summary>
        [EnumAltVal("None", "No dissociation specified")]noDissociationValue = 0,
        [EnumAltVal("?", "Unknown dissociation")]unknownDissociation = 0,
        /// <summary>
        /// Members are told apart by their explicit numbers, not their labels.
        /// collisionInducedDissociation, beamTypeCID and trapTypeCID all show "CID", and
        /// plasmaDesorption and photonDissociation both show "PD", so a lookup by label alone
        /// cannot pick one member.
        /// </summary>
        [EnumAltVal("CID", "Collision-induced dissociation. An ion activation method that uses atoms or molecules to increment the internal energy of mass-selected ions. The term 'collision induced' is used even though in practice the colliding partners are usually neutral. (PSI:MS:Term). Obsolete since 2013-02-18.")]collisionInducedDissociation = 1000133,
        [EnumAltVal("CID", "Collision-induced dissociation. A dissociation method resulting from translational activation, when an ion is accelerated into an inert target gas.")]beamTypeCID = 1000422,
        [EnumAltVal("HCD", "Higher energy beam-type collision-induced dissociation. A type of collision-induced dissociation that occurs at the time of ion injection into the HCD cell.")]higherEnergyBeamTypeCID = 1002481,
        [EnumAltVal("CID", "Collision-induced dissociation. A dissociation method resulting from the collision of an ion with neutral gas atoms which gives rise to a low-energy ion-atom collision.")]trapTypeCID = 1002472,
        [EnumAltVal("PD", "Plasma desorption. Ions are sputtered from the substance being analyzed by a fast fission fragment (e.g., 252Cf) from the nucleus of an atom of radioactive elements that fissions spontaneously.")]plasmaDesorption = 1000134,
        [EnumAltVal("PSD", "Post-source decay. A control method for matrix-assisted laser desorption ionisation (MALDI) that is used for the deliberate fragmentation of ions by increasing the fragmentation energy (without the use of any collision gases) in a region beyond the ion velocity discrimination plane and prior to the detector, thereby generating fragment ion spectra corresponding to the form of the analyte ions.(PSI:MS:Term)")]postSourceDecay = 1000135,
        [EnumAltVal("SID", "Surface induced dissociation. A method used to fragment ions by collision with a surface.")]surfaceInducedDissociation = 1000136,
        [EnumAltVal("BIRD", "Blackbody infrared radiative dissociation. A method to fragment ions by heating them using radiation emitted from heated surfaces in the instrument such that the infrared absorption by the ions results in unimolecular dissociation.(PSI:MS:Term)")]blackbodyInfraredRadiativeDissociation = 1000242,
        [EnumAltVal("ECD", "Electron capture dissociation. An ion-electron reaction dissociation method that results in the cleavage of N-C-alpha bonds of the peptide backbone via the interaction of a low energy electron with a multiply protonated molecule.")]electionCaptureDissociation = 1000250,
        [EnumAltVal("IRMPD", "Infrared multiphoton dissociation. An ion activation method in which multiple low energy infrared photons are absorbed by the ions, increasing their internal energy to the point at which fragmentation occurs.")]infraredMultiphotonDissociation = 1000262,
        [EnumAltVal("SORI", "Sustained off-resonance irradiation. An ion activation method that involves the use of the ion cyclotron motion to introduce an oscillating excitation field, 90 degrees out of phase, to increase the radius of the orbit of the ions.")]sustainedOffResonanceIrradiation = 1000281,
        [EnumAltVal("LE-CID", "Low-energy collision-induced dissociation. A collision-induced dissociation process involving the collision of an ion with neutral atoms or molecules and involving a low energy.")]lowEnergyCollisionInducedDissociation = 1000433,
        [EnumAltVal("PD", "Photodissociation. A dissociation method using photons to dissociate molecules.")]photonDissociation = 1000435,
        [EnumAltVal("ETD", "Electron transfer dissociation. An ion-ion reaction dissociation method that results in the transfer of an electron to a multiply-charged cation, thereby forming an ion whose m/z value is increased by the mass of an electron.")]electronTransferDissociation = 1000598,
        [EnumAltVal("PQD", "Pulsed q dissociation. A beam-type dissociation resulting in low-energy CID scenario and where a reactant ion is mixed in the gas phase with analyte ions, followed by a dissociation of the analyte ions.")]pulsedQDissociation = 1000599,
        [EnumAltVal("ISCID", "In-source collision-induced dissociation. The (typically partial) dissociation of an ion by collision with neutral atoms or molecules in an intermediate pressure region between atmosphere and the main analyzer.")]inSourceCollisionInducedDissociation = 1001880,
        [EnumAltVal("LIFT", "Laser induced fluorescence timing. A technique used to control dissociation of an analyte by using laser induced fluorescence.")]LIFT = 1002000
    }    
    /// <summary>
    /// No explicit values are given, so mz, mhPlusMinus and mr take 0, 1 and 2 in declaration
    /// order; inserting or reordering members shifts any stored numbers.
    /// </summary>
    public enum MassType_e
    {
        [EnumAltVal("m/z")]mz,
        [EnumAltVal("[M+H]+")]mhPlusMinus,
        [EnumAltVal("Mr")]mr,
    }

    /// <summary>
    /// Defines mime type names for MIME HTTP POST requests and parsing Mascot.dat files.
    /// </summary>
    public enum SearchMimeNames_e
    {
        /// <summary>
        /// None of these members has an EnumAltVal, so any text produced from them is the member
        /// name itself, in the case written here; renaming a member changes that text.
        /// </summary>
        CHARGE,
        CLE,
        COM,
        DB,
        DECOY,
        ERRORTOLERANT,
        ERRTOLREPEAT,
        FILE,
        FORMAT,
        FORMVER,
        INSTRUMENT,
        ITOL,
        ITOLU,
        IT_MODS,
        IT_MODS_STR,
        LIBRARY_SEARCH,
        MASS,
        MODS,
        MODS_STR,
        MULTI_SITE_MODS,
        PEAK,
        PEP_ISOTOPE_ERROR,
        PFA,
        QUANTITATION,
        QUE,
        REPORT,
        REPTYPE,
        SEARCH,
        TAXONOMY,
        TOL,
        TOLU,
        USEREMAIL,
        USERNAME,
        USERID,
        SUBCLUSTER,
        CROSSLINKING,
        // Fields of the search form that only the desktop program sets or reads.
        ACQUISITION,
        CLIENTUSERID,
        EXTSEARCH,
        PMF_SOURCE,
        QUERYTAGS,
        /// <summary>
        /// sqfile is the only lower-case member, so a case-sensitive match on its name needs
        /// exactly this spelling.
        /// </summary>
        sqfile
    }


    public enum SearchPriority_e
    {
        /// <summary>
        /// Lower numbers mean higher priority here: HIGH is -20 and LOW is 20, with NORMAL at 0 and
        /// steps of 10 between neighbours.
        /// </summary>
        [EnumAltVal("Low")] LOW = 20,
        [EnumAltVal("Below Normal")] BELOW_NORMAL = 10,
        [EnumAltVal("Normal")] NORMAL = 0,
        [EnumAltVal("Above Normal")] ABOVE_NORMAL = -10,
        [EnumAltVal("High")] HIGH = -20,
        /// <summary>
        /// Each SEARCH_PRIORITY_ alias equals one named level; for example,
        /// SEARCH_PRIORITY_MINUS_20 equals HIGH at -20. The aliases carry no EnumAltVal, and a
        /// value such as -20 has two names.
        /// </summary>
        SEARCH_PRIORITY_20 = LOW, SEARCH_PRIORITY_10 = BELOW_NORMAL, SEARCH_PRIORITY_0 = NORMAL,
        SEARCH_PRIORITY_MINUS_10 = ABOVE_NORMAL, SEARCH_PRIORITY_MINUS_20 = HIGH
    }


    public enum TimeUnits_e
    {
        /// <summary>
        /// unknown is -1 and the real units run 1 to 6 from smallest to largest; no member has 0,
        /// so an unset TimeUnits_e field (default 0) matches none of them.
        /// </summary>
        [EnumAltVal("Unknown")] unknown = -1,
        /// <summary>
        /// The second string is the short unit symbol, such as "ms" for milliseconds; unknown has
        /// none.
        /// </summary>
        [EnumAltVal("Microseconds", "us")] microseconds = 1,
        [EnumAltVal("Milliseconds", "ms")] milliseconds = 2,
        [EnumAltVal("Seconds", "s")] seconds = 3,
        [EnumAltVal("Minutes", "m")] minutes = 4,
        [EnumAltVal("Hours", "h")] hours = 5,
        [EnumAltVal("Days", "d")] days = 6
    }

    /// <summary>
    /// Values run from 0 in declaration order, so None is 0 and is also the value of an unset
    /// field.
    /// </summary>
    public enum Vendor_e
    {
        None,
        Agilent,
        Bruker,
        Sciex,
        Shimadzu,
        Thermo,
        Waters
    }
}
