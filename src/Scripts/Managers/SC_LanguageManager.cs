/*
 * Maps numeric text ids to the game's Chinese strings, some of which have string.Format slots such
 * as {0}. GetText answers an unknown id with an empty string rather than throwing.
 */
using System.Collections.Generic;

/// <summary>
/// The game's texts by id.
/// </summary>
public static class SC_LanguageManager
{
    private static readonly Dictionary<int, string> dic_texts = new Dictionary<int, string>
    {
        { 2, "{0}小时{1}分{2}秒后刷新" },
        { 13, "新纪录！" },
        { 14, "继续" },
        { 15, "领取" },
        { 20, "到达终点{0}次" },
        { 21, "收集{0}枚金币" },
        { 22, "弹跳{0}次" },
        { 23, "抓住{0}个抓点" },
        { 24, "累计前进{0}米" },
        { 25, "使用弹射环{0}次" },
        { 26, "超越{0}名对手" },
        { 27, "终点后跳远{0}米" },
        { 28, "比赛中收集{0}枚金币" },
        { 29, "开始{0}场比赛" },
        { 30, "购买{0}个皮肤" },
        { 49, "购买一个皮肤" },
    };

    public static string GetText(int _i_id)
    {
        // For example, GetText(3) gives "", since 3 has no entry.
        return dic_texts.TryGetValue(_i_id, out string s_text) ? s_text : "";
    }
}
