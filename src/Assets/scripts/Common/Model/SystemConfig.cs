/*
 * Plain data fields. Program stops trying to log in once an update panel appears while forceupdate
 * is 1.
 */
using System;

/// <summary>
/// 系统配置信息（版本、更新地址、规则介绍地址）
/// </summary>
[Serializable]
public class SystemConfig
{
    public int version;
    public string updateurl;
    public string updatemessage;
    public int forceupdate;//1 强制更新
    public string ruleintroduceurl;
}
