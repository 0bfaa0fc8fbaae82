/*
 * Shared separators; delimiter0 ends each answer id in a chooser's queue label.
 */
using UnityEngine;

public static class ServiceSymbols
{
	public static readonly string delimiter0 = "&&&";
	public static readonly string delimiter1 = "###";
}
