/*
 * Exercises the camera parameter collection against a simulated camera: typed lookups by name,
 * limits and validation, raw register and port access, group-qualified names, relations, and
 * saving and loading. xUnit builds a new instance for each test, so each test opens its own camera
 * in the constructor and disposes it afterwards.
 */
using Xunit;

namespace Basler.Pylon.Tests
{
    public class ParameterTests : IDisposable
    {
        private readonly Camera _camera = new Camera();

        public ParameterTests()
        {
            _camera.Open();
        }

        public void Dispose()
        {
            _camera.Dispose();
        }

        /// <summary>
        /// Every test goes through this shorthand, which reads the open camera's collection on each
        /// access.
        /// </summary>
        private IParameterCollection P => _camera.Parameters;

        [Fact]
        public void IntegerAndFloatValuesAreSetWithinTheirLimits()
        {
            var width = P[new IntegerName("Width")];
            Assert.Equal((16L, 1280L, 16L), (width.GetMinimum(), width.GetMaximum(), width.GetIncrement()));
            width.SetValue(1280);
            Assert.Equal(1280, width.GetValue());
            // 1296 is a multiple of the increment 16 but exceeds the maximum 1280, so it is
            // refused for its range alone.
            Assert.Throws<ArgumentOutOfRangeException>(() => width.SetValue(1296));

            var gain = P[new FloatName("Gain")];
            // A float without a fixed step reports a null increment.
            Assert.Equal((0.0, 24.0, (double?)null), (gain.GetMinimum(), gain.GetMaximum(), gain.GetIncrement()));
            gain.SetValue(12.5);
            Assert.Equal(12.5, gain.GetValue());
        }

        [Fact]
        public void EnumIsSetBySymbolAndListsItsValues()
        {
            var format = P[new EnumName("PixelFormat")];
            format.SetValue("Mono12");
            Assert.Equal("Mono12", format.GetValue());
            var all = new[] { "Mono8", "RGB8packed", "BGR8packed", "BGRA8packed", "BayerRG8", "Mono12" };
            Assert.Equal(all, format.GetAllValues());
            // Enumerating the parameter yields the same symbols, in the same order, as
            // GetAllValues.
            Assert.Equal(all, format.ToArray());
            Assert.True(format.CanSetValue("BayerRG8"));
            // Mono16 is not among the listed symbols, so it can be neither checked nor set.
            Assert.False(format.CanSetValue("Mono16"));
            Assert.Throws<ArgumentException>(() => format.SetValue("Mono16"));
        }

        [Fact]
        public void BooleansCommandsAndStringsAreSetOrExecuted()
        {
            var reverseX = P[new BooleanName("ReverseX")];
            reverseX.SetValue(true);
            Assert.True(reverseX.GetValue());

            var trigger = P[new CommandName("TriggerSoftware")];
            trigger.Execute();
            // Once Execute returns, the simulated command has already finished.
            Assert.False(trigger.IsExecuting());

            var userId = P[new StringName("DeviceUserID")];
            var name = userId.GetValue();
            Assert.Equal(16, userId.GetMaxLength());
            userId.SetValue("left camera");
            Assert.Equal("left camera", userId.GetValue());
            // This text has 21 characters, above the maximum of 16; "left camera" with 11 fits.
            Assert.Throws<ArgumentOutOfRangeException>(() => userId.SetValue("a name longer than 16"));
            userId.SetValue(name); // it is also the camera's user-defined name
        }

        [Fact]
        public void RegistersAndPortsAreWrittenAndReadBack()
        {
            var register = P[new ArrayName("TestRegister")];
            Assert.Equal(8, register.GetLength());
            var written = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            register.Write(ref written);
            var read = new byte[8];
            register.Read(ref read);
            Assert.Equal(written, read);

            var port = Assert.IsAssignableFrom<IRawParameter>(P["DevicePort"]);
            // Offset 1 and count 2 skip the leading 0, so 0xBEEF and 0xCAFE go to address 0x10;
            // reading two words back into index 2 of a four-word buffer gives the array asserted
            // below.
            port.WriteRaw(0x10, new ushort[] { 0, 0xBEEF, 0xCAFE }, 1, 2);
            var words = new ushort[4];
            port.ReadRaw(0x10, ref words, 2, 2);
            Assert.Equal(new ushort[] { 0, 0, 0xBEEF, 0xCAFE }, words);
        }

        [Fact]
        public void GroupNamesReachTheirGroupsAndTheCollectionListsThemAll()
        {
            // An @Group/ prefix sends the lookup to that group's map; without it, HeartbeatTimeout
            // is not found among the device parameters, and a backslash also works as the
            // separator.
            Assert.Equal(3000, P[new IntegerName("@TL/HeartbeatTimeout")].GetValue());
            Assert.True(P.Contains(new BooleanName("@InstantCamera/GrabCameraEvents")));
            Assert.False(P.Contains(new IntegerName("HeartbeatTimeout")));
            Assert.IsAssignableFrom<IIntegerParameter>(P["@StreamGrabber\\MaxNumBuffer"]);

            var parameters = P.ToList();
            var names = parameters.Select(p => p.Name).ToList();
            Assert.Contains("Width", names);
            Assert.Contains("NumBuffer", names);
            // Listing the collection leaves out enumeration entries but still returns enum
            // parameters typed as such.
            Assert.DoesNotContain(names, n => n.StartsWith("EnumEntry"));
            Assert.IsAssignableFrom<IEnumParameter>(parameters[names.IndexOf("PixelFormat")]);
        }

        [Fact]
        public void RelationsComeFromCategoriesAndSelectors()
        {
            // Related names come back qualified with their group, and an unknown group yields an
            // empty result rather than an error.
            Assert.Contains("@Device/Width", P.GetParameterRelation("ImageFormatControl", ParameterRelation.ParameterIsCategoryOf, true));
            Assert.Contains("@Device/TriggerMode", P.GetParameterRelation("TriggerSelector", ParameterRelation.ParameterSelects, true));
            Assert.Equal(new[] { "@Device/TriggerSelector" }, P.GetParameterRelation("TriggerMode", ParameterRelation.ParameterIsSelectedBy, false));
            Assert.Empty(P.GetParameterRelation("@Nowhere/Width", ParameterRelation.ParameterSelects, false));
        }

        [Fact]
        public void UnknownAndReadOnlyParametersAreRefused()
        {
            Assert.False(P.Contains(new IntegerName("NoSuchFeature")));
            // The indexer succeeds for an unknown name; the failure comes on first use.
            Assert.Throws<InvalidOperationException>(() => P[new IntegerName("NoSuchFeature")].GetValue());
            // Width exists, but as an integer, so using it as a float fails.
            Assert.Throws<InvalidOperationException>(() => P[new FloatName("Width")].SetValue(1));
            // A name with a dot is refused by the untyped indexer at lookup.
            Assert.Throws<ArgumentException>(() => P["Width.Max"]);
            Assert.Throws<InvalidOperationException>(() => P[new StringName("DeviceModelName")].SetValue("other"));
        }

        [Fact]
        public void SavedParametersLoadBack()
        {
            var file = Path.GetTempFileName();
            var width = P[new IntegerName("Width")];
            var format = P[new EnumName("PixelFormat")];
            width.SetValue(256);
            format.SetValue("RGB8packed");
            P.Save(file, "Device");
            width.SetValue(512);
            // The untyped indexer sets the enum from its text form, so both changes must be undone
            // by Load.
            P["PixelFormat"].ParseAndSetValue("Mono8");
            P.Load(file, "Device");
            P.Refresh();
            P.Poll(100);
            Assert.Equal(256, width.GetValue());
            Assert.Equal("RGB8packed", format.GetValue());
            File.Delete(file);
        }
    }
}
