using UnityEngine;
using System.Collections.Generic;

// FORMAT: Pass name, hash pair.  So ie., new iLocHash("name", int.tostring)
// if the name contains no '{' or '}', then it will wrap it in braces
public class iLocHash 
{
	// Our dictionary
	public Dictionary<string, string> Table;

	// Tell it what we want to replace, and what with
	public iLocHash(params string[] list) {
		// An odd count leaves Table null; iLoc.T checks for a null Table, so no replacements
		// happen.
		if (list.Length % 2 != 0) {
			Logger.Error("Invalid number of strings passed through");
		} else {
			Table = new Dictionary<string, string>();
			
			// Loop through our list, changing i by two each time
			for (int i = 0 ; i < list.Length ; i += 2) {
				// Make sure they're using proper format
				string replaceString = list[i];
				// Bare names are wrapped: "count" becomes "{count}". Repeating a name throws from
				// Dictionary.Add.
				if (!replaceString.Contains("{") && !replaceString.Contains("}")) {
					replaceString = "{" + replaceString + "}";
				}
				Table.Add(replaceString, list[i+1]);
			}
		}
	}
}
