/*
 * Describes one map cell: its object type, a frame counter and three behaviour flags.
 * SetObjectParams derives the flags from m_Type, so call it after every change of m_Type or the
 * flags will describe the previous type. Types with no case in the switch leave the flags as they
 * were; on a new object that means all false.
 */
using UnityEngine;

public class BoulderMapObject
{
	/// <summary>
	/// Selects both the behaviour flags set below and, in BoulderMapRenderer, the texture cell
	/// drawn (from the numeric value minus one).
	/// </summary>
	public eBoulderObjectType m_Type;
    public bool m_bRounded;
    public bool m_bExplodable;
    public bool m_bConsumable;
    
    public int m_Frame;
    
    /// <summary>
    /// Overwrites all three flags together for each listed type, so no flag carries over from an
    /// earlier type.
    /// </summary>
    public void SetObjectParams()
    {
        switch( m_Type )
        {
            case eBoulderObjectType.Space:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            // Mos is the only listed type that is explodable.
            case eBoulderObjectType.Mos:
                m_bRounded = false;
                m_bExplodable = true;
                m_bConsumable = true;
                break;
            // Brick wall counts as rounded here, unlike steel wall, which is neither rounded,
            // explodable nor consumable.
            case eBoulderObjectType.BrickWall:
                m_bRounded = true;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            case eBoulderObjectType.SteelWall:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = false;
                break;

            case eBoulderObjectType.Diamond:
                m_bRounded = true;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            // The falling variants of diamond and boulder lose the rounded flag that their resting
            // forms have.
            case eBoulderObjectType.DiamondFalling:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            case eBoulderObjectType.Dirt:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            // Exit and PreExit share the steel wall's flags: not rounded, not explodable, not
            // consumable.
            case eBoulderObjectType.Exit:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = false;
                break;
            case eBoulderObjectType.PreExit:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = false;
                break;
            case eBoulderObjectType.Boulder:
                m_bRounded = true;
                m_bExplodable = false;
                m_bConsumable = true;
                break;
            case eBoulderObjectType.BoulderFalling:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = true;
                break;

            // All five explosion stages share one set of flags, all false.
            case eBoulderObjectType.ExplodeToSpace0:
            case eBoulderObjectType.ExplodeToSpace1:
            case eBoulderObjectType.ExplodeToSpace2:
            case eBoulderObjectType.ExplodeToSpace3:
            case eBoulderObjectType.ExplodeToSpace4:
                m_bRounded = false;
                m_bExplodable = false;
                m_bConsumable = false;
                break;
        }
    }
}
