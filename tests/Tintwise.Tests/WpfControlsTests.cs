// Tests of the WPF controls (028 syriRoUserControls, 036 hWPFControls). WPF has no runtime on Mono,
// so no test creates a WPF type: the control that GetUserControl builds for each view model is read
// from the compiled syriRoUserControls.dll (Mono.Cecil), without loading WPF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using syriRo.Dispenser;
using Xunit;

namespace Tintwise.Tests
{
    public class WpfControlsTests
    {
        static ModuleDefinition ReadControls()
        {
            // The test assembly's own folder (not the shadow copy), where the build puts the referenced projects.
            string vDir = Path.GetDirectoryName(new Uri(typeof(WpfControlsTests).Assembly.CodeBase).LocalPath);
            return ModuleDefinition.ReadModule(Path.Combine(vDir, "syriRoUserControls.dll"));
        }

        /// <summary>
        /// The switch of GetUserControl: for each case value, the first control (a type of the module
        /// deriving from UserControl) constructed before the case leaves.
        /// </summary>
        static Dictionary<int, TypeDefinition> ReadSwitchCases(MethodDefinition pMethod)
        {
            var vResult = new Dictionary<int, TypeDefinition>();
            Instruction vSwitch = pMethod.Body.Instructions.Single(i => i.OpCode == OpCodes.Switch);
            var vTargets = (Instruction[])vSwitch.Operand;
            for (int vValue = 0; vValue < vTargets.Length; vValue++)
            {
                for (Instruction i = vTargets[vValue]; i != null; i = i.Next)
                {
                    if (i.OpCode == OpCodes.Newobj)
                    {
                        TypeDefinition vType = ((MethodReference)i.Operand).DeclaringType.Resolve();
                        if (vType != null && vType.Module == pMethod.Module && vType.BaseType?.FullName == "System.Windows.Controls.UserControl")
                        {
                            vResult[vValue] = vType;
                            break;
                        }
                    }
                    if (i.OpCode.FlowControl == FlowControl.Branch || i.OpCode.FlowControl == FlowControl.Return || i.OpCode.FlowControl == FlowControl.Throw)
                        break;
                }
            }
            return vResult;
        }

        [Fact]
        public void EachViewModelOfTheDriverMapsToAControl()
        {
            using (ModuleDefinition vModule = ReadControls())
            {
                TypeDefinition vExt = vModule.GetType("syriRo.UserControls.TELREVEXExtensionMethods");
                Assert.NotNull(vExt);
                MethodDefinition vGet = vExt.Methods.Single(m => m.Name == "GetUserControl" && m.Parameters.Count == 6);
                Dictionary<int, TypeDefinition> vCases = ReadSwitchCases(vGet);

                var vMissing = new List<string>();
                foreach (SAETPCPRev1Dispenser.E_TELREVEXViewModels vView in Enum.GetValues(typeof(SAETPCPRev1Dispenser.E_TELREVEXViewModels)).Cast<SAETPCPRev1Dispenser.E_TELREVEXViewModels>().Distinct())
                {
                    TypeDefinition vUC;
                    if (!vCases.TryGetValue((int)vView, out vUC)) vMissing.Add(vView.ToString());
                    else Assert.True(vUC.Methods.Any(m => m.Name == "InitializeComponent"), vUC.Name + " has no XAML");
                }
                Assert.Empty(vMissing);
                Assert.Equal("ConnectionUC", vCases[(int)SAETPCPRev1Dispenser.E_TELREVEXViewModels.Connection].Name);
                Assert.Equal("DispenseProductionUC", vCases[(int)SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production].Name);
                Assert.Equal("DispenserStatusUC", vCases[(int)SAETPCPRev1Dispenser.E_TELREVEXViewModels.Status].Name);
            }
        }
    }
}
