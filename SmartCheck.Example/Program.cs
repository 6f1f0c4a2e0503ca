/*
 * Runs SmartCheckModule in a bare XAF application from the command line. It records one part,
 * operator and weighing activity against the single Registration and prints the derived limits and
 * deviation. It then issues a licence code for the registration's machine id and checks that code
 * against this machine. Exit code 2 means too few arguments, and 0 means the run finished.
 */
using System;
using System.Globalization;
using System.Linq;
using DevExpress.ExpressApp;
using Licensing;
using SmartCheck;
using SmartCheck.Module;
using SmartCheck.Module.BusinessObjects;

// The XAF host's part for SmartCheckModule, from the command line:
//   PART TARGET TOLERANCE OPERATOR-ID OPERATOR-NAME ACTUAL [EXPIRES yyyy-MM-dd] [FLAGS]
class Program
{
  static int Main(string[] args)
  {
    if (args.Length < 6)
    {
      Console.Error.WriteLine("usage: PART TARGET TOLERANCE OPERATOR-ID OPERATOR-NAME ACTUAL [EXPIRES yyyy-MM-dd] [FLAGS]");
      return 2;
    }
    // Invariant culture makes parsing and output independent of the machine's locale, so an
    // argument of 0.5 always parses as one half.
    CultureInfo inv = CultureInfo.InvariantCulture;

    var application = new XafApplication();
    application.Modules.Add(new SmartCheckModule());
    application.Setup();
    application.CheckCompatibility();
    Console.WriteLine($"modules {application.Modules.Count}, database connection {LocalSettings.ConnectionString}");

    IObjectSpace os = application.CreateObjectSpace();
    // Single throws unless exactly one Registration exists; the module's database updater creates
    // it when none is there.
    Registration registration = os.GetObjects<Registration>().Single();
    Scale scale = os.CreateObject<Scale>();
    Part part = os.CreateObject<Part>();
    part.Number = args[0];
    part.TargetWeight = double.Parse(args[1], inv);
    part.Tolerance = double.Parse(args[2], inv);
    part.Scale = scale;
    Operator op = os.CreateObject<Operator>();
    op.ID = args[3];
    op.Name = args[4];
    Activity activity = os.CreateObject<Activity>();
    activity.Part = part;
    activity.Operator = op;
    activity.Scale = scale;
    activity.Actual = double.Parse(args[5], inv);
    // The part, operator, scale and activity, with their links, are saved together in this one
    // commit.
    os.CommitChanges();

    Console.WriteLine(string.Format(inv, "scale {0}: {1} baud, {2}, parity {3}, {4} stop bit(s)", scale.Name, (int)scale.BaudRate, scale.DataBits, scale.Parity, scale.StopBits));
    Console.WriteLine(string.Format(inv, "part {0}: target {1} tolerance {2} -> minimum {3} maximum {4}", part.Number, part.TargetWeight, part.Tolerance, part.Minimum, part.Maximum));
    Console.WriteLine(string.Format(inv, "weighing by {0} ({1}) at {2:yyyy-MM-dd HH:mm:ss}: actual {3} target {4} [{5} .. {6}] deviation {7:0.####}",
      op.Name, op.ID, activity.Time, activity.Actual, activity.Target, activity.Minimum, activity.Maximum, activity.Deviation));

    // Vendor side: a random key made for this run only; the code is bound to the registration's machine id.
    var key = new TKey();
    var issued = new TCode(key, new TMachineModifier(registration.MachineId));
    // Without an expiry argument the code expires one year from today, and without flags
    // SpecialCode is 1.
    issued.ExpirationDate = args.Length > 6 ? DateTime.ParseExact(args[6], "yyyy-MM-dd", inv) : DateTime.Today.AddYears(1);
    issued.SpecialCode = args.Length > 7 ? uint.Parse(args[7], inv) : 1;
    string code = issued.ToString();

    // Customer side: this machine's own modifier.
    var local = new TMachineModifier();
    local.CreateMachineModifier();
    // The customer-side check reuses the vendor's key but takes the modifier computed on this
    // machine, not the one the code was issued with.
    var check = new TCode(code, key, local);
    Console.WriteLine($"machine {local} licence code {code}: valid {check.IsCodeValid()}, expired {check.IsCodeExpired()}, expires {check.ExpirationDate:yyyy-MM-dd}, flags {check.SpecialCode}");
    return 0;
  }
}
