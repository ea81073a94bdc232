using UnityEngine;

/// <summary>
/// Zero-based tab order, separate from the child tab numbers.
/// </summary>
public enum RANKING_TAB        
{
    RANK_HERO       = 0,
    RANK_POWER      = 1,
    RANK_FENG_YUN   = 2,
    RANK_FAMILY     = 3,
    RANK_FUBEN      = 4,
}

/// <summary>
/// Values are explicit and banded with gaps (1-4, 11-16, 21-29, 31-38). Casting an int outside them
/// gives an unnamed value.
/// </summary>
public enum RANKING_CHILD_TAB
{
    PLAYER_LEVEL    =    1, //1(必选)  侠士等级
    PLAYER_MONEY    =    2, //2(必选)  仙币
    PLAYER_FIGHTING =    3, //3(必须)  战力
    PLAYER_BAD_ROLE =    4, // 4 恶侠
    PLAYER_EQUIP    =    11,// 11 装备
    PLAYER_DOUHUN   =    12,// 12 斗魂
	ROLE_YI_HUO		=	 13,// 13 异火
	ROLE_ZUO_QI		=	 14,// 14 坐骑
	ROLE_DOU_YI		=	 15,// 15 斗艺
	ROLE_LIAN_DAN	=	 16,// 16 炼丹
    FAMILY_FIGHTING =    21,// 21 帮派战力
    FAMILY_SCORE    =    22,// 22 帮派战功
    FAMILY_REPUTATION   =23,// 23 名望
    FAMILY_ACHIEVEMENT_STAR=24, // 24 帮派成就
    WEEK_BATTLE_GROUND_SCORE=25,// 25 跨服周荣誉
    BATTLE_GROUND_SCORE =26,// 26 跨服荣誉
    LASTDAY_ACTIVITY_SCORE=27,// 27 昨天跨服
    TODAY_ACTIVITY_SCORE=28,// 28 今日跨服
    ACTIVITY_SCORE  =   29,// 29 跨服
	ROLE_LOVE		=	31,// 侠侣
	ROLE_MAKE_BROTHER=	32,// 结拜
	FUBEN			=	33,// 五行天魔

    FENG_YUN_ZHENG_BA_RANKING	= 34,//风云争霸排行
    FENG_YUN_ZHENG_BA_DOUSHI_RANKING	= 35,//风云争霸斗士排行
    FENG_YUN_ZHENG_BA_YOUXIA_RANKING	= 36,// 游侠
    FENG_YUN_ZHENG_BA_YUANSUSHI_RANKING	= 37,// 元素榜
    FENG_YUN_ZHENG_BA_LIESHAZHE_RANKING	= 38,// 猎杀榜
}
