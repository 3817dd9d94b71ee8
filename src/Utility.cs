/*
 * Tests strings against regular expressions, including a loose URL pattern.
 */
using UnityEngine;
using System;

public class Utility
{
    public static bool CheckIsUrlFormat(string strValue)
    {
        return CheckIsFormat("(http://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?", strValue);
    }

    public static bool CheckIsFormat(string strRegex, string strValue)
    {
        // Null or blank input gives false. The pattern is unanchored, so a match anywhere in the
        // string counts.
        if (strValue != null && strValue.Trim() != string.Empty)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
            return re.IsMatch(strValue) ? true : false;
        }
        else
        {
            return false;
        }

    }
}
