/*
 * Shows a number as a row of dots. Awake creates m_dotNumber dots under this object, and setting
 * Value turns on the first Value dots and turns off the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuDotGauge : MonoBehaviour
{
    [SerializeField]
    private MenuDot m_dotPrefab;

    [SerializeField]
    private int m_dotNumber = 4;

    /// <summary>
    /// With 4 dots, a Value of 2 lights dots 0 and 1. A Value of 0 or less lights none, and 4 or
    /// more lights all. Awake must have run first, or m_dots is empty.
    /// </summary>
    public int Value
    {
        set
        {
            for(int i = 0; i < m_dotNumber; ++i)
            {
                if(i < value)
                {
                    m_dots[i].On = true;
                }
                else
                {
                    m_dots[i].On = false;
                }
            }
        }
    }

    List<MenuDot> m_dots = new List<MenuDot>();

    // Unity
    private void Awake()
    {
        for (int i = 0; i < m_dotNumber; ++i)
        {
            MenuDot dot = Instantiate<MenuDot>(m_dotPrefab);
            dot.transform.SetParent(transform);
            dot.transform.localScale = Vector3.one;
            m_dots.Add(dot);
        }
    }
}
