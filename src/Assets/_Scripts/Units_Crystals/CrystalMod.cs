using UnityEngine;

public struct CrystalMod
{
    public CrystalEffect Effect;
    public float PercentPerLevel;

    public CrystalMod( CrystalEffect effect, float percentPerLevel )
    {
        Effect = effect;
        PercentPerLevel = percentPerLevel;
    }

    /// <summary>
    /// A effect-property converter for more robust conversion.
    /// </summary>
    private static Properties[] effectpropertyMap = new Properties[] {
        Properties.None,
        Properties.Hitpoints,
        Properties.Shield,
        Properties.ResourceRate,
        Properties.ResourceCapacity,
        Properties.Range,
        Properties.FireRate,
        Properties.Damage,
        Properties.UnitSlots,
        Properties.CritChance,
        Properties.ResourceFill,
        Properties.TimeHack
        };

    /// <summary>
    /// Returns the effect bonus of the specified crystal's crystal effect default as a scalar
    /// from 0 to 1 or for the entire range: [0, 1].
    /// </summary>
    public float ComputeEffectBonusOf( Crystal crystal )
    {
        return ( crystal.Template.Level * PercentPerLevel );
    }

    /// <summary>
    /// Converts the properties in the CrystalEffect-to-Properties converter and returns the
    /// corresponding Propertyes if possible. If not, then this method returns Properties.None
    /// in an effort to be more robust! If this happens, there might be a lack within the mapping
    /// list above or the mapping above cannot be found (no mapping could be found).
    /// </summary>
    public Properties GetEffectAsProperty()
    {
        uint index = (uint) Effect;
        if( index >= effectpropertyMap.Length )
        {
            Debug.LogWarning( "The crystal effect " + Effect + " is out of the range of effect-to-property conversion! Please add a mapping. Returning none. (Sam K.)" );
            return Properties.None;
        }
        return effectpropertyMap[ index ];
    }
}
