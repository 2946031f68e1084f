/*
 * Small serializable holders that pair a text label with a value (a float, an int, a colour or a
 * list of floats), plus a record of an object's position, rotation and scale tagged with an id and
 * a dimension. The pair classes set both fields in their constructors, and BasicNamedFloatList
 * copies the incoming list instead of keeping it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UserHandleSpace
{
    [Serializable]
    public class BasicStringFloatList
    {
        public string text;     // 문자열
        public float value;     // 숫자, 실수

        // 생성자
        public BasicStringFloatList(string t, float v)
        {
            text = t;     // 문자
            value = v;    // 숫자, 실수
        }
    }

    [Serializable]
    public class BasicStringIntList
    {
        public string text;     // 문자열
        public int value;       // 숫자, 정수

        // 생성자
        public BasicStringIntList(string t, int v)
        {
            text = t;       // 문자    
            value = v;      // 숫자, 정수
        }
    }

    [Serializable]
    public class BasicStringColorList
    {
        public string text;         // 문자열
        public Color value;         // 색깔

        // 생성자
        public BasicStringColorList(string t, Color v)
        {
            text = t;           // 문자
            value = v;          // 색깔
        }
    }

    [Serializable]
    public class BasicTransformInformation
    {
        public string id = ""; // 스크립트 아이디
        public string dimension = ""; // 2d, 3d
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
    }

    [Serializable]
    public class BasicNamedFloatList
    {
        public string text;
        public List<float> values;

        public BasicNamedFloatList(string id, List<float> vs)
        {
            text = id;
            // A fresh list is built and filled element by element, so later changes to the
            // caller's list do not reach values. Passing [1, 2] and then adding 3 to that list
            // leaves values as [1, 2]. A null vs throws here.
            values = new List<float>();

            vs.ForEach(action =>
            {
                values.Add(action);
            });
        }
    }
}
