// Stand-in for the helper programs the panel starts and waits on (QAToasts, QADPI,
// QAHandler_origin.*, QAUpdate, SunlightReading): copied beside QuickAccess.exe under each of
// those names, it changes nothing and exits 0, which every caller reads as "no value".
namespace QAHelpers
{
    static class Program
    {
        static int Main()
        {
            return 0;
        }
    }
}
