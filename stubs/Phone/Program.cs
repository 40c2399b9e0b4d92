// The stand-in phone's start: shows the open page as text after each step and reads typed (or
// piped) lines: tap NAME|TEXT, type NAME TEXT, enter NAME, flip NAME, time NAME HH:MM,
// scroll NAME [Y], answer BUTTON, wait SECONDS, sleep, resume. Sleep is sent when input ends.
using System;
using System.Globalization;

namespace MelleNix.Phone
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone().Start();
            Print(phone);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                string[] parts = line.Split(' ', 2);
                string rest = parts.Length > 1 ? parts[1] : "";
                Console.WriteLine("> " + line);
                try
                {
                    switch (parts[0])
                    {
                        case "tap": phone.Tap(rest); break;
                        case "type": { string[] p = rest.Split(' ', 2); phone.Type(p[0], p.Length > 1 ? p[1] : ""); break; }
                        case "enter": phone.Enter(rest); break;
                        case "flip": phone.Flip(rest); break;
                        case "time": { string[] p = rest.Split(' ', 2); phone.SetTime(p[0], TimeSpan.Parse(p[1], CultureInfo.InvariantCulture)); break; }
                        case "scroll": { string[] p = rest.Split(' ', 2); phone.Scroll(p[0], p.Length > 1 ? double.Parse(p[1], CultureInfo.InvariantCulture) : (double?)null); break; }
                        case "answer": phone.Answer(rest); break;
                        case "wait": phone.Settle(double.Parse(rest, CultureInfo.InvariantCulture)); break;
                        case "sleep": phone.Sleep(); break;
                        case "resume": phone.Resume(); break;
                        default: Console.WriteLine("Unknown: " + parts[0]); continue;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + ex.Message);
                }
                phone.Settle(1);
                Print(phone);
            }
            phone.Sleep();
        }

        static void Print(Phone phone)
        {
            Console.WriteLine("----------------------------------------");
            Console.Write(phone.Screen());
            Console.WriteLine("----------------------------------------");
        }
    }
}
