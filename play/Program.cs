using UnityEngine;

/// <summary>The start: does the host's part (see README).</summary>
public static class Program
{
    public static void Main()
    {
        StandIn.Frame();
    }
}
