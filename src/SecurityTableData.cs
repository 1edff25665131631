/*
 * Holds a named, colored table entry whose values are strings keyed by name. GetData never throws
 * and falls back to an empty string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SecurityTableData
{
    private Color _objectColor;
    public Color objectColor
    {
        get
        {
            return _objectColor;
        }
        set
        {
            _objectColor = value;
        }
    }

    private string _securityTableDataName;
    public string securityTableDataName
    {
        get
        {
            return _securityTableDataName;
        }
        set
        {
            _securityTableDataName = value;
        }
    }

    private Dictionary<string, string> _dataList = new Dictionary<string, string>();

    public void AddDataToList(string p_key, string p_data)
    {
        // Dictionary.Add throws ArgumentException on a duplicate key, so call ClearDataList before
        // refilling.
        _dataList.Add(p_key, p_data);
    }

    public string GetData(string p_key)
    {
        string value;
        // A null key, a missing key or a null value all yield String.Empty.
        if (p_key != null && _dataList.TryGetValue(p_key, out value) && value != null)
        {
            return value;
        }
        return String.Empty;
    }

    public void ClearDataList()
    {
        _dataList.Clear();
    }
}
