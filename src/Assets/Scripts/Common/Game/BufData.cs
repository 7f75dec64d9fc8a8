/*
 * Serializable holder for one buff's end time, stopped flag and buff time.
 */
using System;

[Serializable]
public class BufData
{
	public int endTime;
	public bool stopped;
	public int bufTime;
}
