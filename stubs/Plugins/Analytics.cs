// Stand-in for the analytics SDK classes GA and Analytics: each call is only logged.
using UnityEngine;

public class Analytics
{
    public static void Event(string eventId, string label) => Debug.Log("Analytics.Event(" + eventId + ", " + label + ")");
}

public class GA : Analytics
{
    public enum PaySource { LeShi }

    public static void FinishLevel(string level) => Debug.Log("GA.FinishLevel(" + level + ")");

    public static void Pay(double cash, PaySource source, string item, int amount, double price) =>
        Debug.Log("GA.Pay(" + cash + ", " + source + ", " + item + ", " + amount + ", " + price + ")");
}
