/*
 * Serializable holder for an info string, product code and validity flag.
 */
using System;
using System.Runtime.CompilerServices;

[Serializable]
public class userInformation
{
	public string info;

	public string productCode;

	public bool valid;
}
