// Stand-in for the UnbiasedTime plug-in (a clock the player cannot wind): a plain stand-in written
// from its callers in src/. It reads the machine's local clock.
using System;

public class UnbiasedTime
{
    public static readonly UnbiasedTime Instance = new UnbiasedTime();

    public DateTime Now()
    {
        return DateTime.Now;
    }
}
