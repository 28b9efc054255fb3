/*
 * Holds three, or optionally four, 1-based indices, where a d of 0 means there is no fourth index.
 * IsValidFor checks that each index in use lies between 1 and sensorCount.
 */
using System;
using UnityEngine;

[Serializable]
public struct Triangle
{
    [Header("Triangle Indices")]
    public int a;
    public int b;
    public int c;
    public int d;

    public Triangle(int a, int b, int c)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = 0;
    }

    public Triangle(int a, int b, int c, int d)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }

    /// <summary>
    /// Example with sensorCount 8: (1, 4, 8) is valid, while (0, 4, 8) and (1, 4, 8, 9) are not.
    /// </summary>
    public bool IsValidFor(int sensorCount)
    {
        bool isTriangleValid = a > 0 && b > 0 && c > 0 &&
            a <= sensorCount && b <= sensorCount && c <= sensorCount;

        if (d == 0)
        {
            return isTriangleValid;
        }

        return isTriangleValid && d > 0 && d <= sensorCount;
    }
}
