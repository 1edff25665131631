/*
 * Serializable record of five filter fields for a security; Clone returns a new instance with each
 * field copied, strings shared by reference.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SecurityFilterVO : System.ICloneable
{
    public string       cusip;
    public int          scenario;
    public int          level;
    public string       region;
    public string       symbol;

    public object Clone()
    {
        SecurityFilterVO newVO = new SecurityFilterVO
        {
            cusip       = cusip,
            scenario    = scenario,
            level       = level,
            region      = region,
            symbol      = symbol,
        };

        return newVO;
    }
}
