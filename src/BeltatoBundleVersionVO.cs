/*
 * Holds a bundle version string and the date it was saved.
 */
using System;
using UnityEngine;

public class BeltatoBundleVersionVO
{
    public string bundleVersion;
    public DateTime saveDate;
}
