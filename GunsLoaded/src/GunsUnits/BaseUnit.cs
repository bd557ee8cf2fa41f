using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ChiseDrive;
using ChiseDrive.Units;

namespace GunsLoaded.GunsUnits
{
    /// <summary>
    /// Template unit class that can be inherited.
    /// </summary>
    class BaseUnit : Unit
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">Owning Game</param>
        /// <param name="settingsFile">Filename of Settings XML</param>
        public BaseUnit(ChiseDriveGame game, string settingsFile)
            : base(game)
        {
        }

        /// <summary>
        /// Function to load settings into this unit class.
        /// </summary>
        private void LoadSettings()
        {
        }

        /// <summary>
        /// Apply loaded settings to this unit
        /// </summary>
        /// <param name="settings">settings structure</param>
        private void Initialize(UnitSettings settings)
        {
        }

        private struct UnitSettings
        {
            public float Scale;
            public float TurnRate;
            public float Acceleration;
            public float Deceleration;
            public float MaxSpeed;
            public float MaxHealth;
            public float StartingHealth;
            public string ModelName;
            public string EffectName;
            public string DiffuseTextureName;
            public string SpecularTextureName;
            public string EmitTextureName;
            public float SpecularPower;
            public float SpecularIntensity;
        }
    }
}
