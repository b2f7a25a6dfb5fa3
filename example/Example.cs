// Plays a scripting client's part: creates a QuoteComPlus, prints its events, and calls its
// methods late-bound, by name, from the lines read on standard input ("" is an empty argument).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Intelligence;

static class Example
{
    static void Main()
    {
        QuoteComPlus quote = new QuoteComPlus();
        quote.OnGetStatus += (status, text) => Console.WriteLine("OnGetStatus " + status + " " + text);
        quote.OnRcvMessage += (id, text) => Console.WriteLine("OnRcvMessage " + id + " " + text);
        quote.OnRcvServerTime += time => Console.WriteLine("OnRcvServerTime " + time.ToString("yyyy/MM/dd HH:mm:ss"));
        quote.OnRecoverStatus += (topic, status, count) => Console.WriteLine("OnRecoverStatus " + topic + " " + status + " " + count);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Words are split on spaces, and empty entries are dropped, so no argument can contain
            // a space. A literal "" word becomes an empty string, because a truly empty word would
            // have been dropped. For example, the line `Login alice ""` gives the arguments
            // {"alice", ""}.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w == "\"\"" ? "" : w).ToArray();
            if (words.Length == 0)
                continue;
            string[] args = words.Skip(1).ToArray();
            // Picks the first public method with that name whose parameters fit the argument
            // count: no more arguments than parameters, and at least as many as the required ones.
            // GetMethods also lists inherited public methods such as ToString, so those can be
            // called too.
            MethodInfo method = typeof(QuoteComPlus).GetMethods().FirstOrDefault(m => m.Name == words[0]
                && args.Length <= m.GetParameters().Length && args.Length >= m.GetParameters().Count(p => !p.IsOptional));
            if (method == null)
            {
                Console.WriteLine("error: QuoteComPlus has no method " + words[0] + " that takes " + args.Length + " arguments");
                continue;
            }
            object result;
            try
            {
                // Each text argument is converted to its parameter's type with the invariant
                // culture, and any trailing optional parameter left out takes its default value. A
                // conversion that fails throws here and is reported by the catch below.
                object[] values = method.GetParameters().Select((p, i) => i < args.Length
                    ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
                result = method.Invoke(quote, values);
            }
            catch (Exception ex)
            {
                // Invoke wraps an exception thrown by the called method in another exception, so
                // the inner one's message is printed when there is one.
                Console.WriteLine("error: " + method.Name + ": " + (ex.InnerException ?? ex).Message);
                continue;
            }
            Console.WriteLine(method.ReturnType == typeof(void) ? method.Name : method.Name + " = " + (result ?? "null"));
            // Only a successful call reaches this pause; every failed line continues at once to
            // the next read.
            Thread.Sleep(500);
        }
        // Reached only once standard input ends, which is when ReadLine returns null.
        quote.Dispose();
    }
}
