namespace GunsLoaded.GunsUnits
{
    using ChiseDrive.Units;
    using ChiseDrive.Graphics;
    using System.Collections.Generic;
    
    /// <summary>
    /// Stores information about a carrier berth.
    /// </summary>
    class Berth
    {
        /// <summary>
        /// Where the ship will physically dock at the carrier.
        /// </summary>
        public Addon BerthPoint;

        /// <summary>
        /// where the ship will use a launch -> berth locomotion routine
        /// </summary>
        public Addon EntryPoint;

        /// <summary>
        /// Stores a reference to the assigned fighter class.
        /// </summary>
        public Fighter AssignedFighter;

        public List<PointLight> BerthLights;
    }
}
