using System;
using LinkWave;

namespace Example
{
    /// <summary>
    /// Joins the consecutive recordings of a folder: Example.exe folder [listing]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            TLBin tlbin = new TLBin(0, 0);
            foreach (string file in tlbin.LinkWave(args[0], args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine(file);
            }
        }
    }
}
