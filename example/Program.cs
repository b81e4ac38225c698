// The shortest program that does the front program's part: it starts the plug-in on the in-memory
// front host stand-in, then raises for each typed line the event that the front would.
using System;
using LormeDor.Front.Plugins.AllaNor;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Host;

/// <summary>
/// Start fills PluginContext with this host, so it must run before the plug-in is built, whose
/// constructor already calls into those services.
/// </summary>
static class Program
{
    private const string Usage = "Type: deleted <order id> | closed <order id> [<payment item id>] | session-closing";

    static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("Usage: Example.exe <data folder>");
            return;
        }
        var host = new FrontHost(args[0]);
        host.Start();
        var plugin = new AllaNorPlugin();
        Console.WriteLine(Usage);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one separator, so "closed   <id>" still splits into two
            // words.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Each command builds a fresh order only for the event and never adds it to
                // host.Orders, so the plug-in sees just its id, status and payments.
                if (words.Length == 2 && words[0] == "deleted")
                    host.RaiseOrderChanged(new Order { Id = Guid.Parse(words[1]), Status = OrderStatus.Deleted });
                else if (words.Length >= 2 && words.Length <= 3 && words[0] == "closed")
                {
                    var order = new Order { Id = Guid.Parse(words[1]), Status = OrderStatus.Closed };
                    // With a third word the closed order gets one payment item of that id; without
                    // it the order has no payments.
                    if (words.Length == 3) order.Payments.Add(new PaymentItem { Id = Guid.Parse(words[2]) });
                    host.RaiseOrderChanged(order);
                }
                else if (line.Trim() == "session-closing")
                    host.RaiseCafeSessionClosing();
                else Console.WriteLine(Usage);
            }
            catch (FormatException)
            {
                // A malformed GUID in any command lands here and only reprints the usage, so the
                // loop keeps reading.
                Console.WriteLine(Usage);
            }
        }
        // Reached when ReadLine returns null at the end of input; disposing the plug-in is where
        // the plug-in test expects it to log out of the loyalty API.
        plugin.Dispose();
    }
}
