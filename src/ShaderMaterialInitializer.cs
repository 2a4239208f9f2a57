/*
 * Gives this sprite's material a random Seed between 0 and 1; using material gives each renderer
 * its own copy.
 */
using System;
using UnityEngine;

public class ShaderMaterialInitializer : MonoBehaviour
{
    private static readonly int Seed = Shader.PropertyToID("Seed");

    private void Awake()
    {
        GetComponent<SpriteRenderer>().material.SetFloat(Seed, UnityEngine.Random.value);
    }
}
