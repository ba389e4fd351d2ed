/*
 * Declares an effect contract with settable visibility and pause flags.
 */
using UnityEngine;


public interface IEffect
{
    bool shown { get; set; }
    bool pause { get; set; }

}
