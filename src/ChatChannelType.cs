using UnityEngine;
public enum ChatChannelType
{
    /// <summary>
    /// The negative values sit outside the 0 to 7 channel range and apart from Complex.
    /// </summary>
    DEFAULT = -9999,             //default

    RecentContacts = -1,        //最近联系人

    World = 0,                  //世界
    Team = 1,                   //组队
    Invite = 2,                 //邀请
    Family = 3,                 //帮派
    Private = 4,                //悄悄话
    XiaoLaBa = 5,               //小喇叭
    
    Normal = 6,                 //普通提示消息频道
    System = 7,                 //系统消息频道
    Complex = 100,				//复合消息（目前是世界组队帮派小喇叭四个频道的数据汇总）
    Once = -100                 //一次性频道
}
