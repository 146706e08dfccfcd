// Stand-in for the UnbiasedTime plug-in (device time that cannot be changed by moving the clock):
// here, the machine's clock.
using System;

public class UnbiasedTime
{
    public static readonly UnbiasedTime Instance = new UnbiasedTime();
    public DateTime Now() { return DateTime.Now; }
}
