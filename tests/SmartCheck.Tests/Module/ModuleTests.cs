/*
 * Builds a DevExpress XAF application holding SmartCheckModule and checks the module's business
 * objects through object spaces. Part derives its limits from target and tolerance, and Activity
 * takes its limits from its Part and computes a deviation and a timestamp. The updater run by
 * CheckCompatibility leaves a single Registration for this machine. A new Scale gets serial
 * defaults, and the host ends up with 14 modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp;
using SmartCheck.Module;
using SmartCheck.Module.BusinessObjects;
using ZENDALIA.Communications.UniPort;
using ZylSerialPort.SerialPort;
using Xunit;

namespace ModuleTests
{
  public class ModuleTests
  {
    // The XAF host's part: load the module, set it up, run its updater.
    static XafApplication Host()
    {
      var app = new XafApplication();
      app.Modules.Add(new SmartCheckModule());
      app.Setup();
      // Each Host call builds a fresh application, so no test shares an object space or objects
      // with another.
      app.CheckCompatibility();
      return app;
    }

    [Fact]
    public void PartGetsMinimumAndMaximumFromTargetAndTolerance()
    {
      Part part = Host().CreateObjectSpace().CreateObject<Part>();
      part.TargetWeight = 10;
      part.Tolerance = 0.5;
      // The limits are target minus and plus tolerance: 10 ± 0.5 gives 9.5 and 10.5.
      Assert.Equal((9.5, 10.5), (part.Minimum, part.Maximum));
    }

    [Fact]
    public void WeighingTakesThePartsLimitsDeviationAndTime()
    {
      IObjectSpace os = Host().CreateObjectSpace();
      Part part = os.CreateObject<Part>();
      part.TargetWeight = 20;
      part.Tolerance = 1;
      Activity activity = os.CreateObject<Activity>();
      var changed = new List<string>();
      activity.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
      // Assigning the Part gives the activity the part's target and limits: 20 ± 1 gives 19 and
      // 21.
      activity.Part = part;
      activity.Actual = 18.5;
      Assert.Equal((20.0, 19.0, 21.0), (activity.Target, activity.Minimum, activity.Maximum));
      // Deviation here is the gap between target and actual, 20 - 18.5 = 1.5, compared to nine
      // decimal places to absorb floating-point error.
      Assert.Equal(1.5, activity.Deviation, 9);
      // Time holds a current timestamp, checked within a one-minute window that covers the test's
      // own run time.
      Assert.InRange(activity.Time, DateTime.Now.AddMinutes(-1), DateTime.Now);
      Assert.Contains("Actual", changed);   // mended: was "ActualWeight"
      Assert.Contains("Maximum", changed);  // mended: was "HighTolerance"
    }

    [Fact]
    public void KeepsOperatorsScalesAndTheOneRegistration()
    {
      XafApplication app = Host();
      app.CheckCompatibility();   // a second update adds no second registration
      IObjectSpace os = app.CreateObjectSpace();
      Operator op = os.CreateObject<Operator>();
      op.ID = "7";
      Scale scale = os.CreateObject<Scale>();
      os.CommitChanges();

      // Single also shows that the updater adds no operator of its own.
      Assert.Same(op, os.GetObjects<Operator>().Single());
      // A new Scale defaults to 9600 baud, 8 data bits, no parity, one stop bit, a local serial
      // port and this machine's name.
      Assert.Equal((SerialBaudRate.br009600, SerialDataWidth.dw8Bits, SerialParityBits.None, 1, PortMode.LocalSerial, Environment.MachineName),
        (scale.BaudRate, scale.DataBits, scale.Parity, scale.StopBits, scale.PortType, scale.Name));
      var local = new Licensing.TMachineModifier();
      local.CreateMachineModifier();
      // The one Registration holds the machine modifier string computed on this computer.
      Assert.Equal(local.ToString(), os.GetObjects<Registration>().Single().MachineId);
    }

    [Fact]
    public void HostLoadsTheModuleWithItsRequiredModulesAndTypes()
    {
      XafApplication app = Host();
      // 14 counts SmartCheckModule together with the modules it requires, so adding or removing a
      // required module changes this number.
      Assert.Equal(14, app.Modules.Count);
      Assert.Contains(typeof(Activity), app.TypesInfo.PersistentTypes);
      // Deviation must be registered as a calculated member, not as a stored one.
      Assert.Contains(typeof(Activity).GetProperty("Deviation"), app.TypesInfo.CalculatedMembers);
      Assert.Single(app.CreateObjectSpace().GetObjects<Registration>());
    }
  }
}
