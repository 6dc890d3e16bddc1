// Stand-in for the plug-in that hides the phone's navigation bar: there is none here.
public static class DisableSystemUI
{
    public static void DisableNavUI() { }
}
