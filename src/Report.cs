/*
 * Serializable report record: user, id, title, description and screenshot strings.
 */
using System.Collections.Generic;
[System.Serializable]
public class Report
{
	public string user;
	public string id;
	public string title;
	public string description;
	public List<string> listScreenShots = new List<string>();
}
