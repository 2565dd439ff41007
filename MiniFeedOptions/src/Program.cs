/*
 * Entry point that only opens the MiniFeed options window, on an STA thread.
 */
using System;

namespace MiniFeedOptions
{
    internal class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            MiniFeedBHO.MiniFeed.ShowOptions();
        }
    }
}
