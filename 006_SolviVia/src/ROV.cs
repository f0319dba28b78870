/*
 * Drives a PRO4 vehicle by mirroring its 240-byte register map. UpdateCSR writes local targets and
 * settings into the map. Responses overwrite parts of it through HandleResponse_CSR or
 * HandleResponse_DeviceSpecific. Each handler then calls PropagateCSR, which parses the whole map
 * back into the thruster, camera, navigation, power and health objects. NextPacketToSend is polled
 * for one packet per cycle: config and null reads during init, then a reset, a custom command,
 * engine-room configuration or the standard control block. Init ends after a fixed count of CSR
 * responses, and from then on local values are sent instead of only read back.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

using SolviVia.Communication;
using SolviVia.Device;

namespace SolviVia
{
	public class ROV : Protocol_PRO4_IDevice {
		
		private const int MAX_ACCESSORIES = 10;
		/// <summary>
		/// Counts of raw ADC and servo UInt16 words PropagateCSR reads; changing either shifts
		/// every register parsed after them.
		/// </summary>
		private const int ADC_CHANNELS = 8;
		private const int SERVO_CHANNELS = 9;

		/// <summary>
		/// Start of the init countdown: HandleResponse_CSR decrements it per CSR response and calls
		/// InitDone when it is 0, so init ends on the eleventh response.
		/// </summary>
		public const int INIT_COMMANDS_USED = 10;

		/// <summary>
		/// NextPacketToSend counts down from this on each poll and asks for the health response
		/// when it hits 0, so health comes once every 51 polls.
		/// </summary>
		private const int HEALTH_REQUEST_PERIOD = 50;
		
		/// <summary>
		/// Filled by ParseHardwareConfigData from the config-data response; SN and the revision
		/// strings come from it.
		/// </summary>
		private DeviceDescriptionPRO4 hardwareConfig;

		// Public
		public object Lock { get; private set; }
		public string SN { get { if(hardwareConfig.DeviceData.SN == null) { return "N/A"; } return hardwareConfig.DeviceData.SN; } }

		/// <summary>
		/// Scale factors for the Control_* methods: Yaw and Surge scale the horizontal mix, Up and
		/// Down scale heave by sign and bound Control_VerticalThruster_Add.
		/// </summary>
		public class ControlGains {
			public double Yaw { get; set; }
			public double Surge { get; set; }
			public double Up { get; set; }
			public double Down { get; set; }
			public bool Modified_Flag { get; set; }

			/// <summary>
			/// Only this method sets Modified_Flag; the constructor leaves it false and nothing
			/// here clears it.
			/// </summary>
			public void SetDirect(double yaw, double surge, double up, double down) {
				this.Yaw = yaw;
				this.Surge = surge;
				this.Up = up;
				this.Down = down;
				Modified_Flag = true;
			}

			public ControlGains() {
				this.Yaw = 0.5;
				this.Surge = 0.5;
				this.Up = 1;
				this.Down = 1;
			}
		}
		public ControlGains controlGains;
		
		/// <summary>
		/// Three thrusters: 0 and 1 are the horizontal pair set by Control_HorizontalThrusters, 2
		/// is heave.
		/// </summary>
		public Thruster[] thruster;
		
		/// <summary>
		/// Four slots are created but only 0 and 1 map to registers; slot 1 is the one the heading
		/// toggle drives and gets declination added in UpdateCSR.
		/// </summary>
		public AutoMode[] autoMode;
		public Navigation navigation;
		public UmbillicalTurns umbilicalTurns;
		
		public PowerManager powerManager;
		public Camera mainCamera;
		public Lights mainLights;
		public Health health;
		
		public int AccessoryCnt;
		public UInt32[] AccessoryID;
		
		public int[] adc_raw;
		public int[] servo_raw;
		public int servo_timebase;

		/// <summary>
		/// Joins the bytes with dots, e.g. {2,4,1} gives "2.4.1"; before the first parse the array
		/// is all zeros.
		/// </summary>
		public string FirmwareString {
			get {
				string version = "";
				for(int i = 0; i < FirmwareVersion.Length - 1; i++) {
					version += FirmwareVersion[i] + ".";
				}
				version += FirmwareVersion[FirmwareVersion.Length-1];
				return version;
			}
		}

		/// <summary>
		/// Filled by PropagateCSR from registers 235-237 and used there to choose the
		/// yaw/pitch/roll scaling.
		/// </summary>
		public byte[] FirmwareVersion = new byte[3];
		public string[] HardwareComponentVersion {
			get {
				return hardwareConfig.Revision;
			}
		}

		public string HardwareComponentVersionString = "N/A";
		/// <summary>
		/// Only data structure version 1 is understood: revisions are joined by newlines, e.g.
		/// {"A","B"} gives "A\nB", and an empty revision list leaves null. Any other version gives
		/// "N/A".
		/// </summary>
		private void SetHardwareComponentVersionString() {
			if (hardwareConfig.DataStructVersionNumber == 1) {
				string temp = null;
				foreach (string cname in hardwareConfig.Revision) {
					if (temp == null) {
						temp = "";
					}
					else {
						temp += "\n";
					}
					
					temp += cname;
				}
				HardwareComponentVersionString = temp;
			}
			else {
				HardwareComponentVersionString = "N/A";
			}

		}

		/// <summary>
		/// Map addresses where the short streaming responses are copied; they match where
		/// PropagateCSR reads depth, attitude, water temperature, internal temperature and
		/// available power.
		/// </summary>
		private UInt32 StartAddress_Depth = 102;
		private UInt32 StartAddress_Attitude = 104;
		private UInt32 StartAddress_WaterTemp = 122;
		private UInt32 StartAddress_InternalTemp = 130;
		private UInt32 StartAddress_TotalPower = 95;



		/// <summary>
		/// Local register map: UpdateCSR writes into it, responses overwrite parts of it, and
		/// PropagateCSR and the Build* methods read it.
		/// </summary>
		private SolviVia.Communication.CSR csr {
			get;
			set;
		}

		public double watertemp { get; set; }

		/// <summary>
		/// Cleared by InitDone and when a save packet is built; nothing here sets it true.
		/// </summary>
		public bool AnyConfigChanged { get; set; }
		
		
		public enum SelectedCamera { MainCamera, ExternalCamera };
		/// <summary>
		/// Kept as bit 0 of the camera control state byte that UpdateCSR sends: clear means main
		/// camera. The setter changes only that bit.
		/// </summary>
		public SelectedCamera currentCamera {
			get { if ((mainCamera.ControlState & 1) == 0) { return SelectedCamera.MainCamera; }
				return SelectedCamera.ExternalCamera; }
			set
			{
				
				if (value == SelectedCamera.MainCamera)
				{
					mainCamera.ControlState &= ~1;
				}
				else
				{
					mainCamera.ControlState |= 1;
				}
			}
		}

		/// <summary>
		/// Outside init, makes NextPacketToSend send configuration (calibration, save or the
		/// 90-byte block) instead of the 15-byte control block.
		/// </summary>
		public bool EngineRoomMode { get; set; }

		private int RequestHealtResponseTimeout = HEALTH_REQUEST_PERIOD;

		private bool _InitMode = false;
		private int initCommandsToSend;
		/// <summary>
		/// Setting true rearms the countdown; setting false leaves it. While true, PropagateCSR
		/// skips UpdateCSR, so the device's map flows into the object unchanged.
		/// </summary>
		public bool InitMode { get { return _InitMode; } 
			set { 
				_InitMode = value;
				if (_InitMode) {
					initCommandsToSend = INIT_COMMANDS_USED;
				}
			} 
		}

		/// <summary>
		/// True while the countdown is 10 to 6, so the first five init polls request config data.
		/// </summary>
		public bool GetSNMode { get { return initCommandsToSend > (INIT_COMMANDS_USED - 5); } }
		/// <summary>
		/// SaveParameters_CodeType value: SaveOverride while a save is queued, OperationPending
		/// after the save packet is built, OperationComplete once the device reports it.
		/// </summary>
		private int SaveParametersCode = (int)SaveParameters_CodeType.Normal;
		public bool SaveParameters { get { return SaveParametersCode == (int)SaveParameters_CodeType.SaveOverride; }
			// Clearing moves to OperationPending, not Normal, so CommsTimeout stays long until
			// PropagateCSR reads OperationComplete back.
			set { 
				if (value) {
					SaveParametersCode = (int)SaveParameters_CodeType.SaveOverride;
				}
				else {
					SaveParametersCode = (int)SaveParameters_CodeType.OperationPending;
				}
			} 
		}
		public bool SaveParametersOperationPending { get { return SaveParametersCode == (int)SaveParameters_CodeType.OperationPending; } }
		/// <summary>
		/// Normal counts as complete so the default state keeps the short timeout.
		/// </summary>
		public bool SaveParametersOperationComplete { get { return SaveParametersCode == (int)SaveParameters_CodeType.OperationComplete || SaveParametersCode == (int)SaveParameters_CodeType.Normal; } }



		private bool _RequestResetFlag = false;
		/// <summary>
		/// Reading clears the flag, so each RequestReset yields one reset packet. NextPacketToSend
		/// doesn't read it during init, so a request made then waits.
		/// </summary>
		private bool RequestResetFlag {
			get { bool ret = _RequestResetFlag; _RequestResetFlag = false; return ret; } 
			set { _RequestResetFlag = value; } 
		}
		public void RequestReset() {
			RequestResetFlag = true;
		}
		
		/// <summary>
		/// Set by the response handler and consumed by GotAck; volatile because the two may run on
		/// different threads.
		/// </summary>
		private volatile bool _gotAck = false;
		
		/// <summary>
		/// The CustomCommandBuf property copies in and out under customCommandLock;
		/// NextPacketToSend sends it once and sets it to null.
		/// </summary>
		private byte[] customCommandBuf = null;
		private object customCommandLock = new object();
		
		/// <summary>
		/// Edge latch for Control_SwitchCamera, same rule as OneShotControlFunction.
		/// </summary>
		private bool CameraSwitching = false;


		/// <summary>
		/// Edge trigger for button input: the action runs once when the duration first turns
		/// positive and rearms only after a 0 is seen. E.g. durations 0, 0.1, 0.2, 0, 0.1 run it
		/// twice; negative values neither fire nor rearm.
		/// </summary>
		private class OneShotControlFunction {
			private bool OneShot;
			private Action action;
			public OneShotControlFunction(Action a) {
				this.OneShot = true;
				this.action = a;
			}

			public void Control(double btnDuration) {
				if (btnDuration == 0) {
					OneShot = true;
				}

				if (btnDuration > 0 && OneShot) {
					OneShot = false;
					action();
				}
			}
		}
		/// <summary>
		/// Created lazily on the first call of the matching Control_Toggle method.
		/// </summary>
		OneShotControlFunction ToggleAutoHeading;
		OneShotControlFunction ToggleAutoDepth;

		/// <summary>
		/// Run at the start of UpdateCSR before any register is written, so an override can change
		/// targets that are sent in the same pass.
		/// </summary>
		public List<IOverrideBase> overrides { get; set; }
		
		/// <summary>
		/// Payloads share a layout: bytes 0-5 attitude, 6-7 depth, then water temperature or health
		/// fields from byte 8.
		/// </summary>
		public enum DeviceSpecificResponsePacketType {
			ACK								= 0x01,
			FULL_ATTITUDE_DEPTH				= 0x02,
			FULL_ATTITUDE_DEPTH_WATER_TEMP	= 0x03,
			FULL_ATTITUDE_DEPTH_HEALTH		= 0x04,
		};

		/// <summary>
		/// Register addresses in the 240-byte map, fixed by the sequential reads and Seek skips in
		/// PropagateCSR against the writes in UpdateCSR.
		/// </summary>
		public enum CSR_Indicies {
			// Targets 0-14 (3 thrusters x2, lights, tilt, focus, camera state, buttons, 2 auto
			// targets x2), then PropagateCSR's Seek(4) and one ReadByte land on 20.
			ThrusterConfig				= 20,
			// 9 Int16 thruster settings (deadband, max limit, slew) follow: 20 + 18.
			PID_Config					= 38,
			// 2 x 4 Int16 PID gains end at 54, then PropagateCSR's Seek(16): 54 + 16; its 2 + 7
			// Int16 and 2 bytes end at 90, the length BuildFullControlCommand copies.
			PowerManagerConfig			= 70,
			// Seek(5) after 90 reaches TotalPower 95; depth 102, attitude 104, water temp 122 and
			// internal temp 130 follow, then health, 8 adc, 9 servo, timebase, 2 x 4 PID errors
			// and 3 raw magnetometer Int16 put the compass offsets at 202; the 25 bytes that
			// BuildCompassCalibrateCommand copies from here end with HSI_Flag.
			HSI							= 202,
			// 6 Int16 offsets/coefficients end at 214, then PropagateCSR's Seek(12).
			HSI_Flag					= 226,
			// Seek(8), 3 firmware bytes: the save code at 238,
			// Protocol_PRO4_Packet.ADDR_APPLICATION_SAVE_CONFIG.
			Peroidic_Packet_Config		= 238,
		};

		/// <summary>
		/// Values of the save code register (238).
		/// </summary>
		public enum SaveParameters_CodeType {
			// Local states only, never sent: UpdateCSR writes the register only for SaveOverride.
			Normal						= 0,
			OperationPending			= 1,
			// Protocol_PRO4_Packet.CSR_SAVE_SETTINGS_PASSWORD, the 0x1234 UpdateCSR writes to 238.
			SaveOverride				= Protocol_PRO4_Packet.CSR_SAVE_SETTINGS_PASSWORD,
			// Protocol_PRO4_Packet.CSR_SAVE_SETTINGS_COMPLETE, read back from 238 by PropagateCSR.
			OperationComplete			= Protocol_PRO4_Packet.CSR_SAVE_SETTINGS_COMPLETE,
		};


		/// <summary>
		/// mainCamera must exist before currentCamera is set, because the setter edits its control
		/// state.
		/// </summary>
		public ROV() {
			Lock = new object();
			CommStatistics = new CommStats();
			
			InitMode = true;
			EngineRoomMode = false;
			initCommandsToSend = INIT_COMMANDS_USED;
			
			this.controlGains = new ControlGains();

			this.thruster = new Thruster[3];
			for (int i = 0; i < thruster.Length; i++) this.thruster[i] = new Thruster();
			
			this.autoMode = new AutoMode[4];
			for (int i = 0; i < autoMode.Length; i++) this.autoMode[i] = new AutoMode();
			
			this.navigation = new Navigation();
			this.umbilicalTurns = new UmbillicalTurns();
			
			this.powerManager = new PowerManager();
			this.mainCamera = new Camera();
			this.currentCamera = SelectedCamera.MainCamera;
			this.mainLights = new Lights();
			this.AccessoryCnt = 0;
			this.AccessoryID = new UInt32[MAX_ACCESSORIES];
			
			this.health = new Health();

			this.adc_raw = new int[ADC_CHANNELS];
			this.servo_raw = new int[SERVO_CHANNELS];
			
			this.hardwareConfig = new DeviceDescriptionPRO4();
			
			this.csr = new SolviVia.Communication.CSR();
		}

		/// <summary>
		/// Runs once the device's map has been parsed into the object, so later UpdateCSR passes
		/// send the device's own values back rather than defaults.
		/// </summary>
		private void InitDone() {
			InitMode = false;
			AnyConfigChanged = false;
			
			this.navigation.PressureOffset_Set();
		}

		/// <summary>
		/// Serialises local state into the map. CSR_SetData advances addr past each value, so the
		/// first block fills 0-14 in order. Each later block starts by assigning addr to its
		/// CSR_Indicies address. Casts to Int16 or byte truncate toward zero and, unchecked, wrap
		/// values outside their range.
		/// </summary>
		public void UpdateCSR() {
			if (overrides != null) {
				foreach (var o in overrides) {
					// Overrides that do not implement IOverride<ROV> are ignored.
					if (o is IOverride<ROV>) {
						((IOverride<ROV>)o).Control(this);
					}
				}
			}

			UInt32 addr = 0;
			// Inverted thrusters are negated here and again on read, so the object always holds
			// the un-inverted sign.
			for(int i = 0; i < 3; i++) {
				if (this.thruster[i].InvertThrusterRotation) {
					csr.CSR_SetData(ref addr, (Int16)(-this.thruster[i].Target));
				}
				else {
					csr.CSR_SetData(ref addr, (Int16)(this.thruster[i].Target));
				}
			}
			csr.CSR_SetData(ref addr, (byte)(this.mainLights.Target));
			csr.CSR_SetData(ref addr, (byte)(this.mainCamera.Tilt));
			csr.CSR_SetData(ref addr, (byte)(this.mainCamera.Focus));
			csr.CSR_SetData(ref addr, (byte)(this.mainCamera.ControlState));
			csr.CSR_SetData(ref addr, (byte)this.mainCamera.ManualButtonState);
			
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[0].Target));
			// The heading target gets magnetic declination added and is wrapped: 350 + 15 = 365
			// becomes 5, and 10 - 15 = -5 becomes 355. OFF passes through unchanged, and exactly
			// 360 is kept.
			if (this.autoMode[1].Target == AutoMode.OFF) {
				csr.CSR_SetData(ref addr, AutoMode.OFF);
			}
			else {
				double temp = this.autoMode[1].Target + this.navigation.MagneticDeclination;
				if (temp > 360) {
					temp = temp % 360;
				}
				if (temp < 0) {
					temp = 360 + temp;
				}
				csr.CSR_SetData(ref addr, (Int16)(temp));
			}
			
			// Jumps to 20, leaving bytes 15-19 as the device sent them.
			addr = (UInt32)CSR_Indicies.ThrusterConfig;
			
			// Scaled to thousandths, e.g. deadband 0.05 gives 50; slew rate uses ten-thousandths.
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[0].Deadband * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[1].Deadband * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[2].Deadband * 1000));

			csr.CSR_SetData(ref addr, (Int16)(this.thruster[0].Max_limit_set * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[1].Max_limit_set * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[2].Max_limit_set * 1000));

			csr.CSR_SetData(ref addr, (Int16)(this.thruster[0].Slew_rate * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[1].Slew_rate * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.thruster[2].Slew_rate * 10000));
			
			
			addr = (UInt32)CSR_Indicies.PID_Config;
			
			// Gains in ten-thousandths: P 0.5 gives 5000; a gain above 3.2767 doesn't fit an
			// Int16.
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[0].pid.P * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[0].pid.I * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[0].pid.D * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[0].pid.K * 10000));

			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[1].pid.P * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[1].pid.I * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[1].pid.D * 10000));
			csr.CSR_SetData(ref addr, (Int16)(this.autoMode[1].pid.K * 10000));
			
			
			addr = (UInt32)CSR_Indicies.PowerManagerConfig;
			// Current and voltage limits in hundredths (12.5 gives 1250), the next seven in
			// thousandths, and the two power bytes in hundredths, so only 0 to 2.55 fit.
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.Current_LimitMax * 100));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.Voltage_LimitMin * 100));
			
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_Voltage_decrement * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_Voltage_increment * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_Current_decrement * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_Current_increment * 1000));
			
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.ThrustDelta_LimitMax * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_MaxThrust_clamp * 1000));
			csr.CSR_SetData(ref addr, (Int16)(this.powerManager.PowerAvailable_MaxThrust_increment * 1000));
			
			csr.CSR_SetData(ref addr, (byte)(this.powerManager.Absolute_Power_min * 100));
			csr.CSR_SetData(ref addr, (byte)(this.powerManager.Absolute_Power_max * 100));
			
			// Compass offsets and coefficients are written unscaled.
			addr = (UInt32)CSR_Indicies.HSI;
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.offset[0]));
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.offset[1]));
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.offset[2]));
			
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.coeffictents[0]));
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.coeffictents[1]));
			csr.CSR_SetData(ref addr, (Int16)(navigation.CompassCalibration.coeffictents[2]));
			

			addr = (UInt32)CSR_Indicies.HSI_Flag;
			csr.CSR_SetData(ref addr, navigation.CompassCalibration.Flag);


			// The 0x1234 save code reaches register 238 only while a save is queued.
			if (this.SaveParameters) {
				addr = (UInt32)CSR_Indicies.Peroidic_Packet_Config;
				csr.CSR_SetData(ref addr, (Int16)SaveParametersCode);
			}
		}
		
		/// <summary>
		/// Every read advances the stream, so each width and Seek here must match CSR_Indicies and
		/// UpdateCSR. A mismatch shifts every later field. Values only the device writes (attitude,
		/// power, health, firmware, save code) reach the object only here. Parsing runs under Lock.
		/// </summary>
		public void PropagateCSR() {
			// UpdateC0ntrols based on threaded input
			if (!InitMode) {
				UpdateCSR();
			}
			
			// Propagate CSR
			lock (Lock) {
				byte[] buf = csr.CSR_GetDataCopy(0, (UInt32)csr.csr_buffer.Length);
				MemoryStream ms = new MemoryStream(buf, 0, buf.Length);
				BinaryReader b = new BinaryReader(ms);
				for(int i = 0; i < 3; i++) {
					this.thruster[i].Target = (int)b.ReadInt16();
					if (this.thruster[i].InvertThrusterRotation) {
						this.thruster[i].Target *= -1;
					}
				}
				this.mainLights.Target = (int)b.ReadByte();
				// Tilt and focus are written as bytes but read signed, so -56 is written as 200
				// and reads back as -56.
				this.mainCamera.Tilt = (int)b.ReadSByte();
				this.mainCamera.Focus = (int)b.ReadSByte();
				this.mainCamera.ControlState = (int)b.ReadByte();
				this.mainCamera.ManualButtonState = (Camera.CameraButtonCommands)b.ReadByte();
				
				
				for(int i = 0; i < 2; i++) {
					int target = (int)b.ReadInt16();
					// After init the heading slot holds UpdateCSR's own value with declination
					// applied; reading it back would add the declination again on every response.
					if (i == 0 || InitMode) {
						this.autoMode[i].Target = target;
					}
				}
				// Skips the registers after the two auto targets.
				ms.Seek(4, SeekOrigin.Current);
				b.ReadByte();
				
				for(int i = 0; i < 3; i++) {
					// Undoes UpdateCSR's scaling: 50 becomes 0.05.
					this.thruster[i].Deadband = (double)b.ReadInt16();
					this.thruster[i].Deadband /= 1000;
				}
				for(int i = 0; i < 3; i++) {
					this.thruster[i].Max_limit_set = (double)b.ReadInt16();
					this.thruster[i].Max_limit_set /= 1000;
				}
				for(int i = 0; i < 3; i++) {
					this.thruster[i].Slew_rate = (double)b.ReadInt16();
					this.thruster[i].Slew_rate /= 10000;
				}
				
				for(int i = 0; i < 2; i++) {
					PID p = this.autoMode[i].pid;
					p.P = (double)b.ReadInt16();
					p.I = (double)b.ReadInt16();
					p.D = (double)b.ReadInt16();
					p.K = (double)b.ReadInt16();
					p.P /= 10000;
					p.I /= 10000;
					p.D /= 10000;
					p.K /= 10000;
				}
				// Skips 54-69 to reach the power manager block at 70.
				ms.Seek(16, SeekOrigin.Current);
				
				// Read unsigned though written as Int16, so a negative setting comes back large:
				// -1 is written as 65535, which reads as 655.35.
				this.powerManager.Current_LimitMax = (double)b.ReadUInt16();
				this.powerManager.Current_LimitMax /= 100;
				this.powerManager.Voltage_LimitMin = (double)b.ReadUInt16();
				this.powerManager.Voltage_LimitMin /= 100;
				
				this.powerManager.PowerAvailable_Voltage_decrement = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_Voltage_decrement /= 1000;
				this.powerManager.PowerAvailable_Voltage_increment = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_Voltage_increment /= 1000;
				this.powerManager.PowerAvailable_Current_decrement = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_Current_decrement /= 1000;
				this.powerManager.PowerAvailable_Current_increment = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_Current_increment /= 1000;
				
				this.powerManager.ThrustDelta_LimitMax = (double)b.ReadUInt16();
				this.powerManager.ThrustDelta_LimitMax /= 1000;
				this.powerManager.PowerAvailable_MaxThrust_clamp = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_MaxThrust_clamp /= 1000;
				this.powerManager.PowerAvailable_MaxThrust_increment = (double)b.ReadUInt16();
				this.powerManager.PowerAvailable_MaxThrust_increment /= 1000;

				this.powerManager.Absolute_Power_min = (double)b.ReadByte();
				this.powerManager.Absolute_Power_min /= 100;
				this.powerManager.Absolute_Power_max = (double)b.ReadByte();
				this.powerManager.Absolute_Power_max /= 100;
				
				// Skips 90-94. PowerAvailable is at 95, tether drop (tenths) at 96 and the shared
				// horizontal limit (hundredths) at 97. The heave actual limit is copied from its
				// set value, not read.
				ms.Seek(5, SeekOrigin.Current);
				this.powerManager.PowerAvailable = (int)b.ReadByte();
				this.powerManager.Tether_voltage_drop = (double)b.ReadByte() / 10.0;
				
				thruster[0].Max_limit_actual = thruster[1].Max_limit_actual = (double)b.ReadByte() / 100;
				thruster[2].Max_limit_actual = thruster[2].Max_limit_set;
				// Skips 98-101 to reach depth at 102.
				ms.Seek(4, SeekOrigin.Current);
				
				navigation.Pressure = (double)b.ReadUInt16();
				// Firmware 2.4 and later sends tenths of a degree, e.g. 1234 gives 123.4; older
				// firmware sends whole degrees. The FirmwareVersion tested is the one from the
				// previous pass, since this pass reads it later.
				if (VersionInfo_ROV.Check_DeciDegreeYawPitchRoll(FirmwareVersion)) {
					navigation.Yaw = (double)b.ReadInt16() / 10.0;
					navigation.Pitch = (double)b.ReadInt16() / 10.0;
					navigation.Roll = (double)b.ReadInt16() / 10.0;
				}
				else {
					navigation.Yaw = (double)b.ReadInt16();
					navigation.Pitch = (double)b.ReadInt16();
					navigation.Roll = (double)b.ReadInt16();
				}

				navigation.YawAcceleration = (double)b.ReadInt16();
				navigation.PitchAcceleration = (double)b.ReadInt16();
				navigation.RollAcceleration = (double)b.ReadInt16();

				navigation.SurgeAcceleration = (double)b.ReadInt16() / 10000.0;
				navigation.SwayAcceleration = (double)b.ReadInt16() / 10000.0;
				navigation.HeaveAcceleration = (double)b.ReadInt16() / 10000.0;
				
				// Turn counting waits for init to end.
				if (!InitMode) {
					umbilicalTurns.Update(navigation.Yaw);
				}

				// Hundredths: 2150 gives 21.5.
				watertemp = (double)b.ReadInt16();
				watertemp /= 100;
				
				// Tether and 12 V voltages are stored ×10; the 12 V current is raw.
				this.powerManager.Voltage_Tether = (double)b.ReadUInt16() * 10;
				this.powerManager.Voltage_12v = (double)b.ReadUInt16() * 10;
				this.powerManager.Current_12v = (double)b.ReadUInt16();
				
				this.health.InternalTemp = (double)b.ReadUInt16();
				this.health.InternalHumidity = b.ReadUInt16();
				
				this.health.CommunicationErrorCount = b.ReadUInt16();
				this.health.MaxiumDepth = b.ReadUInt16();
				this.health.MaximumHumidity = b.ReadUInt16();
				this.health.TotalRuntime = b.ReadInt32();
				
				// Eight ADC and nine servo words, then the timebase, keep the PID errors at their
				// fixed place.
				for(int i = 0; i < ADC_CHANNELS; i++) {
					this.adc_raw[i] = b.ReadUInt16();
				}
				for(int i = 0; i < SERVO_CHANNELS; i++) {
					this.servo_raw[i] = b.ReadUInt16();
				}
				this.servo_timebase = b.ReadUInt16();
				
				// PID errors are raw; output is in ten-thousandths, so 5000 gives 0.5.
				this.autoMode[0].pid.P_error = b.ReadInt16();
				this.autoMode[0].pid.I_error = b.ReadInt16();
				this.autoMode[0].pid.D_error = b.ReadInt16();
				this.autoMode[0].pid.RawOutput = b.ReadInt16();
				this.autoMode[0].pid.RawOutput = this.autoMode[0].pid.RawOutput/10000.0;
				
				this.autoMode[1].pid.P_error = b.ReadInt16();
				this.autoMode[1].pid.I_error = b.ReadInt16();
				this.autoMode[1].pid.D_error = b.ReadInt16();
				this.autoMode[1].pid.RawOutput = b.ReadInt16();
				this.autoMode[1].pid.RawOutput = this.autoMode[1].pid.RawOutput/10000.0;
				
				this.navigation.Magnetometer_RAW[0] = (double)b.ReadInt16();
				this.navigation.Magnetometer_RAW[1] = (double)b.ReadInt16();
				this.navigation.Magnetometer_RAW[2] = (double)b.ReadInt16();
				
				// Offsets at 202, read back as UpdateCSR wrote them, unscaled.
				this.navigation.CompassCalibration.offset[0] = (double)b.ReadInt16();
				this.navigation.CompassCalibration.offset[1] = (double)b.ReadInt16();
				this.navigation.CompassCalibration.offset[2] = (double)b.ReadInt16();
				
				this.navigation.CompassCalibration.coeffictents[0] = (double)b.ReadInt16();
				this.navigation.CompassCalibration.coeffictents[1] = (double)b.ReadInt16();
				this.navigation.CompassCalibration.coeffictents[2] = (double)b.ReadInt16();
				
				
				// Skips 214-225 to the flag at 226.
				ms.Seek(12, SeekOrigin.Current);
				this.navigation.CompassCalibration.Flag = b.ReadByte();
				
				// Skips 227-234; firmware bytes are 235-237.
				ms.Seek(8, SeekOrigin.Current);

				FirmwareVersion[0] = b.ReadByte();
				FirmwareVersion[1] = b.ReadByte();
				FirmwareVersion[2] = b.ReadByte();

				UInt16 saveParametersCode = b.ReadUInt16();
				// Only OperationComplete is taken, so a queued or pending local save state is
				// never replaced by another value in 238.
				if (saveParametersCode == (int)SaveParameters_CodeType.OperationComplete) {
					SaveParametersCode = saveParametersCode;
				}
				
				ms.Seek(1, SeekOrigin.Current);
				
				ms.Seek(7, SeekOrigin.Current);
				b.Close();
				ms.Close();
			}
		}


		////////////////////////////////////////////////////////////////////////////////////////////////
		// Protocol_PRO4_Packet Generation Methods to Prepare Specific Requests
		////////////////////////////////////////////////////////////////////////////////////////////////
		private Protocol_PRO4_Packet BuildStandardControlCommand(byte desiredResponse) {
			// Sends bytes 0-14 from address 0: thruster targets, lights, camera and the two auto
			// targets.
			const byte EDIT_MASK = 0;
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, EDIT_MASK, csr.CSR_GetDataCopy(0, 15));
		}
		
		/// <summary>
		/// Sends bytes 0-89: the control block plus thruster, PID and power configuration.
		/// </summary>
		private Protocol_PRO4_Packet BuildFullControlCommand(byte desiredResponse) {
			const byte EDIT_MASK = 0;
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, EDIT_MASK, csr.CSR_GetDataCopy(0, 90));
		}

		/// <summary>
		/// The edit address doubles as the start offset: 25 bytes from 202.
		/// </summary>
		private Protocol_PRO4_Packet BuildCompassCalibrateCommand(byte desiredResponse) {
			const byte EDIT_MASK = (byte)CSR_Indicies.HSI;
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, EDIT_MASK, csr.CSR_GetDataCopy(EDIT_MASK, 25));
		}

		
		/// <summary>
		/// No payload, so the request only asks for the response type.
		/// </summary>
		private Protocol_PRO4_Packet BuildNullReadCommand(byte desiredResponse) {
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, 0, null);
		}
		
		/// <summary>
		/// During init the reset is broadcast; afterwards it goes to node ID 1.
		/// </summary>
		private Protocol_PRO4_Packet BuildResetCommand() {
			byte idToReceive = Protocol_PRO4_Packet.ID_BROADCAST;
			if (!InitMode) {
				idToReceive = NetworkID;
			}
			return Protocol_PRO4_Packet.BuildResetCommand(idToReceive);
		}
		
		private Protocol_PRO4_Packet BuildFullCSRControlCommand(byte desiredResponse) {
			const byte EDIT_MASK = 0;
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, EDIT_MASK, csr.CSR_GetDataCopy(EDIT_MASK, 240));
		}

		/// <summary>
		/// Two bytes at 238, the save code register.
		/// </summary>
		private Protocol_PRO4_Packet BuildSaveParametersCommand(byte desiredResponse) {
			const byte EDIT_MASK = (byte)CSR_Indicies.Peroidic_Packet_Config;
			return Protocol_PRO4_Packet.Build_Request(this.NetworkID, desiredResponse, EDIT_MASK, csr.CSR_GetDataCopy(EDIT_MASK, 2));
		}
				
        //>>> IDevice members
        public string DeviceName { get { return "PRO4 Rov"; } set {} }

		public bool UsesRawComms { get { return false; } }

		public byte DeviceType { get  { return (byte)DeviceTypes.DEVICE_PRO4_ROV;} set  {} }
		/// <summary>
		/// Fixed at 1; the setter ignores writes.
		/// </summary>
		public byte NetworkID { get  { return (byte) 1;} set  {} }
		public byte NetworkGroupID { get  { return (byte) 0;} set  {} }
		
		/// <summary>
		/// Payload bytes 0-5 go to the yaw/pitch/roll registers at 104 and bytes 6-7 to depth at
		/// 102.
		/// </summary>
		private void Handle_Attitude(byte[] payload) {
			csr.CSR_SetData(StartAddress_Attitude, payload, 0, 6);
			csr.CSR_SetData(StartAddress_Depth, payload, 6, 2);
		}
		
		/// <summary>
		/// Read-and-clear: each ACK is reported once.
		/// </summary>
		public bool GotAck {
			get { bool ret = _gotAck;
				if (_gotAck) {
					_gotAck = false;
				}
				return ret; 
			} 
		}

		/// <summary>
		/// Returns true only for the three attitude responses; ACK only sets the flag, and unknown
		/// types are ignored. Every call ends with PropagateCSR. Water temperature comes from
		/// payload bytes 8-9, and health from bytes 8-11 (to 130) and byte 12 (to 95).
		/// </summary>
		public bool HandleResponse_DeviceSpecific(int responseTypeId, byte [] payload) {
			// Generic response
			bool ret = false;
			switch ((DeviceSpecificResponsePacketType)responseTypeId) {
				case DeviceSpecificResponsePacketType.ACK:
					_gotAck = true;
					break;
				case DeviceSpecificResponsePacketType.FULL_ATTITUDE_DEPTH:
					Handle_Attitude(payload); 
					ret = true;
					break;
				case DeviceSpecificResponsePacketType.FULL_ATTITUDE_DEPTH_WATER_TEMP:
					csr.CSR_SetData(StartAddress_WaterTemp, payload, 8, 2); 
					Handle_Attitude(payload);
					ret = true;
					break;
				case DeviceSpecificResponsePacketType.FULL_ATTITUDE_DEPTH_HEALTH:
					Handle_Attitude(payload);
					csr.CSR_SetData(StartAddress_InternalTemp, payload, 8, 4);
					csr.CSR_SetData(StartAddress_TotalPower, payload, 12, 1);
					ret = true;
					break;
				default:
					break;
			}
			
			PropagateCSR();
			
			return ret;
		}
		/// <summary>
		/// The config-data address is parsed as the hardware description; any other payload is
		/// stored at its address.
		/// </summary>
		public void HandleResponse_CSR(UInt32 addr, byte [] payload) {
			if (addr == Protocol_PRO4_Packet.ADDR_CONFIG_DATA) {
				this.ParseHardwareConfigData(payload);
			}
			else {
				csr.CSR_SetData(addr, payload);
			}

			// Countdown 10 to 1 just decrements; at 0 InitDone runs and the count drops to -1,
			// which stops further checks until InitMode is set again.
			if (initCommandsToSend >= 0) {
				if (initCommandsToSend == 0) {
					this.InitDone();
				}
				initCommandsToSend--;
			}


			PropagateCSR();
		}

        public void ParseHardwareConfigData(byte[] rawData) {
			// The first byte is dropped before the buffer is handed to the description.
			this.hardwareConfig.Buffer = rawData.Skip(1).ToArray();
			SetHardwareComponentVersionString();
		}
		
		/// <summary>
		/// One packet per poll unless communications are disabled.
		/// </summary>
		public UInt32 CountPacketsToSend {
			get { if (!this.CommsDisabled) { return 1; } else { return 0; } }
		}
		public CommStats CommStatistics { get; set; }

		/// <summary>
		/// Priority: init reads, then reset, custom command, engine-room configuration, then the
		/// standard control block. The health counter advances on every call, even during init.
		/// </summary>
		public Protocol_PRO4_Packet NextPacketToSend {
			get {
				Protocol_PRO4_Packet ret = null;

				byte desiredResponseType;
				
				if (RequestHealtResponseTimeout == 0) {
					desiredResponseType = (byte)(Protocol_PRO4_Packet.PredefinedPacketTypes.CSR_Write_Read | Protocol_PRO4_Packet.PredefinedPacketTypes.Response_FULL_ATTITUDE_DEPTH_HEALTH);
					RequestHealtResponseTimeout = HEALTH_REQUEST_PERIOD;
				}
				else {
					desiredResponseType = (byte)(Protocol_PRO4_Packet.PredefinedPacketTypes.CSR_Write_Read | Protocol_PRO4_Packet.PredefinedPacketTypes.Response_FULL_ATTITUDE_DEPTH_WATER_TEMP);		
					RequestHealtResponseTimeout--;				
				}

				
				if (ret == null) {
					if (InitMode) {
						if (this.GetSNMode) {
							desiredResponseType = (byte)Protocol_PRO4_Packet.PredefinedPacketTypes.CSR_Read;
							ret = Protocol_PRO4_Packet.Build_Request_ConfigData(NetworkID);
						}
						else {
							desiredResponseType = (byte)Protocol_PRO4_Packet.PredefinedPacketTypes.CSR_Read;
							ret = BuildNullReadCommand(desiredResponseType);
						}
						
					}
					else if (RequestResetFlag) {
						ret = BuildResetCommand();
						InitMode = true;
					}
					else if (null != customCommandBuf) {
						// Sent to the custom command address; the buffer is cleared so it goes out
						// once.
						ret = Protocol_PRO4_Packet.Build_Request( NetworkID, (byte)1, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, customCommandBuf );
						customCommandBuf = null;
					}
					else if (EngineRoomMode) {
						// Compass calibration comes before a save, and a save before the full
						// block.
						desiredResponseType = (byte)Protocol_PRO4_Packet.PredefinedPacketTypes.CSR_Read;
						if (navigation.CompassCalibration.TransferPending) {
							ret =  BuildCompassCalibrateCommand(desiredResponseType);
						}
						else if(this.SaveParameters) {
							ret = BuildSaveParametersCommand(desiredResponseType);
							// Clearing SaveParameters moves the code to OperationPending, which
							// holds CommsTimeout at 2000 ms until the device confirms.
							AnyConfigChanged = false;
							SaveParameters = false;
						}
						else {
							ret = BuildFullControlCommand(desiredResponseType);
						}
					}
					else 
					{
						ret = BuildStandardControlCommand(desiredResponseType);
					}
				}
				
				return ret;
			}
		}
		
		/// <summary>
		/// Copies in both directions, so callers and the pending buffer never share an array.
		/// </summary>
		public byte[] CustomCommandBuf { 
			get {
				lock (customCommandLock) {
					if (customCommandBuf == null) {
						return null;
					}
					else {
						return (byte[])customCommandBuf.Clone();
					}
				}
			}
			set {
				lock (customCommandLock) {
					if (value == null) {
						this.customCommandBuf = null;
					}
					else {
						this.customCommandBuf = (byte[])value.Clone();
					}
				}
			}
		}
		
		/// <summary>
		/// Prefixes the ASCII bytes with 255: "Hi" gives {255, 'H', 'i'}. Encoding.ASCII turns
		/// non-ASCII characters into '?'.
		/// </summary>
		public string CustomCommandStr {
			set { 
				
				byte[] encoded = ASCIIEncoding.ASCII.GetBytes(value);
				
				byte[] buf = new byte[encoded.Length + 1];
				buf[0] = 255;
				
				encoded.CopyTo(buf, 1);
				CustomCommandBuf = buf;
			}
		}

		/// <summary>
		/// Connected means a reception within the last 500 ms.
		/// </summary>
		public bool IsConnected { get { 
				return ((DateTime.Now - this.CommStatistics.LastReceptionTime).TotalMilliseconds < 500);
			}
		}


		/// <summary>
		/// 2000 ms while a save awaits confirmation, otherwise 100 ms.
		/// </summary>
		public UInt32 CommsTimeout {
			get {
				if (!this.SaveParametersOperationComplete) {
					return 2000;
				}
				return 100;
			}
		}
		public virtual void ResetCommunications() {
			this.CommStatistics.ConsecutiveMissedResponseCount = 0;
			this.CommsDisabled = false;
		}
		/// <summary>
		/// Excluded from XML serialisation.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual bool CommsDisabled { get; set; }

		/// <summary>
		/// Magnitudes take the gain and the absolute value; the signs come from theta. With gains
		/// 0.5: surge 1, yaw 0 gives 50, 50; yaw 1, surge 0 gives 50, -50; both 1 gives 0.354 each,
		/// so 70 and 0. Each side is clamped to ±1, then scaled to ±100 and truncated.
		/// </summary>
		public void Control_HorizontalThrusters(double surge, double yaw) {
			
			// Rather than calculating the difference then adding, calculate sum and difference
			// this allows for both yaw and surge at max output
			
			double theta = Math.Atan2(surge, yaw);
			double yawMag = Math.Abs(this.controlGains.Yaw * yaw);
			double surgeMag = Math.Abs(this.controlGains.Surge * surge);
			double yawVector = yawMag * Math.Cos(theta);
			double surgeVector = surgeMag * Math.Sin(theta);
			double diff = surgeVector;
			double sum  = surgeVector;
			
			diff += yawVector;
			sum -= yawVector;
			
			diff = Math.Min(diff, 1.0);
			diff = Math.Max(diff, -1.0);
			
			sum = Math.Min(sum, 1.0);
			sum = Math.Max(sum, -1.0);
			
			diff *= 100;
			sum *= 100;
			
			thruster[0].Target = (int)diff;
			thruster[1].Target = (int)sum;
		}
		
		/// <summary>
		/// Positive heave is scaled by Up, negative by Down, then clamped and truncated: 0.8 with
		/// Up 1 gives 80.
		/// </summary>
		public void Control_VerticalThruster(double heave) {
			const int HEAVE_THRUSTER_INDEX = 2;
			
			// HEAVE
			if (heave > 0) {
				heave *= this.controlGains.Up;
			}
			else {
				heave *= this.controlGains.Down;
			}
			
			heave = Math.Min(heave, 1.0);
			heave = Math.Max(heave, -1.0);
			
			this.thruster[HEAVE_THRUSTER_INDEX].Target = (int)(heave * 100);
		}
		
		/// <summary>
		/// Changes Thrust, not Target, and only for a positive input.
		/// </summary>
		public void Control_VerticalThruster_Zero(double control_parameter) {
			const int HEAVE_THRUSTER_INDEX = 2;
			
			if (control_parameter > 0) {
				this.thruster[HEAVE_THRUSTER_INDEX].Thrust = 0;
			}
		}
		
		/// <summary>
		/// Accumulates Thrust within -Down to Up: 0.9 + 0.3 with Up 1 gives 1.
		/// </summary>
		public void Control_VerticalThruster_Add(double heave_increment) {
			const int HEAVE_THRUSTER_INDEX = 2;
			
			double vertical = this.thruster[HEAVE_THRUSTER_INDEX].Thrust;
			vertical += heave_increment;
			
			vertical = Math.Min(vertical, controlGains.Up);
			vertical = Math.Max(vertical, -controlGains.Down);
			
			this.thruster[HEAVE_THRUSTER_INDEX].Thrust = vertical;
		}
		
		/// <summary>
		/// Toggles once per press; a 0 duration rearms it.
		/// </summary>
		public void Control_SwitchCamera(double btn_duration) {
			if (btn_duration == 0) {
				CameraSwitching = false;
			}
			
			if (!CameraSwitching && btn_duration > 0) {
				CameraSwitching = true;
				
				if (this.currentCamera == SelectedCamera.MainCamera) {
					this.currentCamera = SelectedCamera.ExternalCamera;
				}
				else {
					this.currentCamera = SelectedCamera.MainCamera;
				}
			}
		}


		/// <summary>
		/// Engaging takes the current yaw truncated (123.7 gives 123); UpdateCSR adds declination
		/// before sending.
		/// </summary>
		public void Control_ToggleAutoHeading(double btnDuration) {
			if (ToggleAutoHeading == null) {
				ToggleAutoHeading = new OneShotControlFunction(() => {
					if (autoMode[1].Target == AutoMode.OFF) {
						autoMode[1].Target = (int)navigation.Yaw;
					}
					else {
						autoMode[1].Target = AutoMode.OFF;
					}
					autoMode[1].EngagementToggleFlag = true;
				});
			}

			ToggleAutoHeading.Control(btnDuration);
		}
		/// <summary>
		/// Only raises the engagement flag; autoMode[0].Target isn't changed here.
		/// </summary>
		public void Control_ToggleAutoDepth(double btnDuration) {
			if (ToggleAutoDepth == null) {
				ToggleAutoDepth = new OneShotControlFunction(() => {
					autoMode[0].EngagementToggleFlag = true;
				});
			}

			ToggleAutoDepth.Control(btnDuration);
		}
	}

}
