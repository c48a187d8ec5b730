/// <summary>
/// Music tracks with explicit, non-sequential integer values, so each member keeps its number
/// whatever its position. Any stored or compared integer therefore depends on these exact values,
/// not on declaration order. None is 0 and is the value of an unset Music field. Members are
/// grouped by the name prefixes EP0 and EP1, then by area. Two PlaceHolderAmbient entries come
/// last. Adding a track means choosing a new explicit value, since an implicit one would follow the
/// previous member's number and could collide with an existing entry.
/// </summary>
public enum Music {
    None = 0,
    EP0_10_10 = 1185853579,
    EP0_2_2 = 1079647424,
    EP0_4_4 = 862263025,
    EP0_5_5 = 33406396,
    EP0_6_6 = 2014814614,
    EP0_7_7 = 673333585,
    EP0_EP0CreditsTrack = 1757835790,
    EP0_EP0MainMenu = 805521825,
    EP0_Prologue1_1 = 321711419,
    EP0_Prologue1_BACKUPHuntingBattleOriginalNOTINUSE = 834854991,
    EP0_Prologue1_BAtteryMachineDiscover = 1180199959,
    EP0_Prologue1_BAtteryMachineInsertBattery = 312784551,
    EP0_Prologue1_Bodybag = 952522366,
    EP0_Prologue1_BodybagButton = 1829144551,
    EP0_Prologue1_FirstRoom = 1927618651,
    EP0_Prologue1_PistolPickup = 1277126664,
    EP0_Prologue1_PostPistolRoom = 1398399016,
    EP0_Prologue1_Prologue1_1FirstHall = 235970842,
    EP0_Prologue1_Prologue1_1FirstHallButton = 527106197,
    EP0_Prologue1_Prologue1_2Ambient = 1042449298,
    EP0_Prologue2_Prologue2Church = 889505419,
    EP0_Prologue2_Prologue2ChurchBerserker = 1449216019,
    EP0_Prologue2_Prologue2Exploration = 1160486384,
    EP0_Prologue2_Prologue2Traintracks = 962934531,
    EP0_Prologue3_Prologue3BetweenTestChambers = 1801317779,
    EP0_Prologue3_Prologue3Candle = 2136935605,
    EP0_Prologue3_Prologue3TestChamber = 635452715,
    EP0_Prologue3_Prologue3TestChamberAction = 351849988,
    EP0_Prologue4_Prologue4Ambient = 493355432,
    EP1_EP1CreditsMusic = 20704001,
    EP1_EP1MenuMusic = 974555473,
    EP1_Farm_FarmAction = 676202799,
    EP1_Farm_FarmAmbient = 1041674877,
    EP1_Farm_FarmBoss = 392235997,
    EP1_Farm_FarmExploration = 27617614,
    EP1_FreezerCleanLab_FreezerCleanAction = 1182312202,
    EP1_FreezerCleanLab_FreezerCleanAmbient = 588725647,
    EP1_FreezerCleanLab_FreezerCleanAmbientSilent = 2136935606,
    EP1_FreezerCleanLab_FreezerCleanBoss = 286845127,
    EP1_FreezerCleanLab_FreezerCleanExploration = 1067223491,
    EP1_GuardBase_GuardBaseAction = 31330441,
    EP1_GuardBase_GuardBaseAmbient = 893255923,
    EP1_GuardBase_GuardBaseAmbientSilent = 2136935607,
    EP1_GuardBase_GuardBaseBoss = 2136935616,
    EP1_HuntingGrounds_HuntingGroundsAction = 1969457650,
    EP1_HuntingGrounds_HuntingGroundsActionSurprise = 2136935614,
    EP1_HuntingGrounds_HuntingGroundsAllDead = 660382438,
    EP1_HuntingGrounds_HuntingGroundsAvannah = 1187288868,
    EP1_HuntingGrounds_HuntingGroundsBoss = 89061065,
    EP1_LVL3_LVL3Action = 1968191037,
    EP1_LVL3_LVL3FirstBassriff = 787210022,
    EP1_LVL3_LVL3FromElevator = 87789183,
    EP1_LVL3_LVL3TheyDidntResist = 353951212,
    EP1_MeatLake_MeatLakeAction = 538483038,
    EP1_MeatLake_MeatLakeAmbient = 1905476346,
    EP1_MeatLake_MeatLakeAmbientSilent = 2136935608,
    EP1_MeatLake_MeatLakeBoss = 835754130,
    EP1_MeatLake_MeatLakeExploration = 1207367289,
    EP1_Object808_Object808Action = 143404281,
    EP1_Object808_Object808Ambient = 190142005,
    EP1_Object808_Object808AmbientSilent = 2136935609,
    EP1_Object808_Object808LivingQuarters = 1560530653,
    EP1_Object808_Object808PencilHallStinger = 1020403659,
    EP1_Object808_Object808PickedUp = 1051880083,
    EP1_Operation_OperationAction = 1019499453,
    EP1_Operation_OperationAmbient = 1768383832,
    EP1_Operation_OperationAmbientSilent = 2136935610,
    EP1_Operation_OperationBoss = 2136935615,
    EP1_TheDescend_TheDescendAction = 170069110,
    EP1_TheDescend_TheDescendAmbient = 2117345078,
    EP1_TheDescend_TheDescendAmbientPart1 = 2136935611,
    EP1_TheDescend_TheDescendAmbientPart2 = 2136935612,
    EP1_TheDescend_TheDescendAmbientPart3 = 2136935613,
    EP1_TheDescend_TheDescendExploration = 341499559,
    EP1_TheManager_TheManagerBoss = 1159495958,
    PlaceHolderAmbient1 = 1485712725,
    PlaceHolderAmbient2 = 276319567,
}
