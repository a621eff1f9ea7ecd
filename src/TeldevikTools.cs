/*
 * Prints a message, then counts down to zero in place on the same console line, one second per
 * number, so 10 takes about eleven seconds.
 */
using System;

namespace RenbeLor
{
    class TeldevikTools
    {

        public static void countDown(string text, int seconds)
        {
            Console.Write(text);

            for (var i = seconds; i >= 0; i--)
            {
                Console.CursorLeft = text.Length + 1;
                Console.Write("{0} ", i);
                System.Threading.Thread.Sleep(1000);
            }
            Console.WriteLine("\r\n");

        }



    }
}
