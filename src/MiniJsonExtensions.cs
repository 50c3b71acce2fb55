/*
 * Extension methods that wrap MiniJSON encoding and decoding so strings and tables can call them
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MiniJsonExtensions
{
	public static string toJson( this Hashtable obj )
	{
		return MiniJSON.jsonEncode(obj);
	}
	
	
	public static string toJson( this Dictionary<string,string> obj )
	{
		return MiniJSON.jsonEncode(obj);
	}
	
	
	public static ArrayList arrayListFromJson( this string json )
	{
		// The as cast yields null when the decoded JSON root is not of the requested type, such as
		// an object read as a list.
		return MiniJSON.jsonDecode(json) as ArrayList;
	}
	
	
	public static Hashtable hashtableFromJson( this string json )
	{
		return MiniJSON.jsonDecode(json) as Hashtable;
	}
}
