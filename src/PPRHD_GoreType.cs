/// <summary>
/// Gore kinds grouped in numeric bands: decals 10 to 40, droplets 101, gibs 1001 and 1010, corpses
/// 2001, and shells 3001.
/// </summary>
public enum PPRHD_GoreType
{
    Generic				= 0,
    
	DECALS_Blood 		= 10,
	DECALS_BulletWhole	= 20,
    DECALS_Smoke        = 30,
    DECALS_BloodPlane   = 40,
    
    
    DROPLET_Generic		= 101,
            
    GIBS_Meat			= 1001,
    GIBS_Tech			= 1010,
    
    CORPSES_CorpseGenericEnemy = 2001,
    
    SHELLS_Generic		= 3001
}
