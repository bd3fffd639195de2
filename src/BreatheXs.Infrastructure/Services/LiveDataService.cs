/*
 * Polls a set of devices on a repeating timer, reading telemetry over the comms interface,
 * optionally storing it, and turning each reading into alarm records that are saved, emailed, kept
 * live or closed. StartAsync takes the devices and sensors, reads each device's byte order,
 * firmware and alarm settings once, and then takes a first reading. After that, each timer tick
 * repeats the same poll. StopAsync closes every still-open alarm and halts the timer. A
 * single-slot semaphore lets only one start, tick or stop run at a time, and every successful poll
 * ends by publishing the devices and sensors on the message hub.
 */
using AirXsComms;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using System.Timers;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Infrastructure.Services
{
    public sealed class LiveDataService : ILiveDataService, IDisposable
    {
        #region Private

        private readonly IAirXsComms _airXsComms;
        private readonly ITelemetryService _telemetryService;
        private readonly IAlarmService _alarmService;
        private readonly IProcessSensorAlarmService _processSensorAlarmService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IEmailService _emailService;
        private readonly IMessageHub _messageHub;
        private readonly ILogger<LiveDataService> _logger;

        private bool _logData;
        private List<ISensor> _sensors;
        private System.Timers.Timer _loggingTimer;
        /// <summary>
        /// After StartAsync this holds the caller's own list, so the caller's IDevice objects are
        /// the ones that get byte order, firmware, alarm settings and latest telemetry written into
        /// them.
        /// </summary>
        private List<IDevice> _devices;
        /// <summary>
        /// Rebuilt on every poll from the alarms each device keeps live, and emptied on stop.
        /// </summary>
        private List<Alarm> _triggeredAlarms;
        /// <summary>
        /// Newest line first, capped at ten entries by AddDebugData.
        /// </summary>
        private List<string> _debugData;
        // One start, poll or stop at a time.
        private readonly SemaphoreSlim _runLock = new(1, 1);

        #endregion
        public LiveDataService(IAirXsComms airXsComms, ITelemetryService telemetryService, IAlarmService alarmService, IProcessSensorAlarmService processSensorAlarmService, IMessageHub messageHub, IAppSettingsService appSettingsService, IEmailService emailService, ILogger<LiveDataService> logger)
        {
            _airXsComms = airXsComms;
            _telemetryService = telemetryService;
            _alarmService = alarmService;
            _processSensorAlarmService = processSensorAlarmService;
            _appSettingsService = appSettingsService;
            _emailService = emailService;
            _messageHub = messageHub;
            _logger = logger;

            // A timer exists from construction on, so StartAsync and Dispose can dispose it
            // without a null check.
            _loggingTimer = new System.Timers.Timer();
            // Gives the read-only properties empty lists before the first start.
            Reset();
        }

        /// <summary>
        /// These properties return the live lists rather than snapshots, so readers see what later
        /// polls and restarts put in them.
        /// </summary>
        public IReadOnlyList<IDevice> Devices => _devices;

        public IReadOnlyList<ISensor> Sensors => _sensors;

        public bool IsRunning { get; private set; }

        public IReadOnlyList<Alarm> Alarms => _triggeredAlarms;

        public IReadOnlyList<string> DebugData => _debugData;

        // Starts the timer based on the interval saved in the settings that should start getting the device telemetry data. 
        public async Task<bool> StartAsync(List<IDevice> devices, List<ISensor> sensors, bool logData)
        {
            await _runLock.WaitAsync();
            try
            {
                // Also clears the status lines of any previous run before the new ones are added.
                Reset();
                _sensors = sensors;
                _devices = devices;
                _logData = logData;
                _triggeredAlarms = new List<Alarm>();
                IsRunning = true;

                // A fresh timer is built on each start so Elapsed has exactly one handler; reusing
                // the old timer would attach the handler again on every start and poll several
                // times per tick.
                _loggingTimer.Dispose();
                _loggingTimer = new System.Timers.Timer();
                _loggingTimer.Elapsed += LoggingTimer_Elapsed;
                // LoggingInterval is in seconds; for example, 30 becomes a TimeSpan of 30 s and
                // then 30000 ms. System.Timers.Timer rejects a value of zero or less with an
                // ArgumentException.
                _loggingTimer.Interval = new TimeSpan(0, 0, _appSettingsService.Get().LoggingInterval).TotalMilliseconds;
                _loggingTimer.Start();
                AddDebugData("Started live data service.");

                // When reading the settings fails, GetDeviceSettingsAsync stops the timer, clears
                // IsRunning and rethrows, so the exception reaches the catch below. The finally
                // block still releases the lock.
                if (!await GetDeviceSettingsAsync())
                {
                    this.IsRunning = false;
                    this.AddDebugData("Could not start live data service.");
                    return this.IsRunning;
                }
                // The first poll runs while the lock is still held, so any tick that fires in the
                // meantime is skipped rather than queued.
                await GetLiveDataAsync();
                
                return this.IsRunning;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(StartAsync)); throw;
            }
            finally
            {
                _runLock.Release();
            }
        }
        // Stops the timer and sets the alarm end time.
        public async Task<bool> StopAsync()
        {
            await _runLock.WaitAsync();
            try
            {
                // Alarms are closed before the timer stops. If closing throws, the timer keeps
                // running and IsRunning stays true.
                await UpdateAlarmsAsync();
                _loggingTimer.Stop();
                IsRunning = false;
                _triggeredAlarms = new List<Alarm>();
                AddDebugData("Stopped live data service.");
                // IsRunning was just cleared, so a completed stop returns true.
                return !IsRunning;
            }
            catch(Exception ex)
            {
                AddDebugData($"Error stopping the live data service: {ex.Message}.");
                _logger.LogError(ex, nameof(StopAsync)); throw;
            }
            finally
            {
                _runLock.Release();
            }
        }

        /// <summary>
        /// This is an async void event handler with no caller to observe its exceptions, so every
        /// failure is caught, logged and shown in the debug lines here.
        /// </summary>
        private async void LoggingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while a start, poll or stop is still running is skipped.
            if (!await _runLock.WaitAsync(0))
                return;
            try
            {
                // A tick still in flight when a stop finishes finds IsRunning false and does
                // nothing.
                if (IsRunning)
                    await GetLiveDataAsync();
            }
            catch(Exception ex)
            {
                AddDebugData($"Error: {ex.Message}.");
                _logger.LogError(ex, nameof(LoggingTimer_Elapsed));
            }
            finally
            {
                _runLock.Release();
            }
        }
        // Resets the LiveDataService object for a new run.
        private void Reset()
        {
            _devices = new List<IDevice>();
            _sensors = new List<ISensor>();
            _triggeredAlarms = new List<Alarm>();
            _debugData = new List<string>();
        }

        private async Task<bool> GetDeviceSettingsAsync()
        {
            try
            {
                // For each device, the byte order is read first because the firmware and alarm
                // reads take it as input, and the firmware version is in turn passed to the alarm
                // read. LiveAlarms starts empty for the run.
                foreach (IDevice device in _devices)
                {
                    AddDebugData($"Getting settings for device {device.Name}.");
                    device.ByteOrder = await _airXsComms.GetByteOrderAsync(device);
                    device.FirmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(device);
                    device.SensorAlarms = await _airXsComms.GetModbusAlarmsAsync(device, device.FirmwareVersion, device.SerNo, device.ByteOrder);
                    device.LiveAlarms = new List<Alarm>();
                }
                return true;
            }
            catch (Exception ex)
            {
                AddDebugData($"Error getting the device settings: {ex.Message}.");
                _logger.LogError(ex, nameof(GetDeviceSettingsAsync));
                // Any failure stops the timer and marks the service stopped before rethrowing, so
                // no ticks poll devices that were only partly set up.
                _loggingTimer.Stop();
                IsRunning = false;
                throw;
            }
        }
        // Gets live device telemetry data. Gets triggered from the logging timer.
        private async Task GetLiveDataAsync()
        {
            try
            {
                // Cleared at the start of each poll so it ends up holding only this poll's ongoing
                // alarms across all devices.
                _triggeredAlarms.Clear();
                foreach (IDevice device in _devices)
                {
                    AddDebugData($"Getting telemetry data for device {device.Name}.");
                    device.LatestTelemetry = await _airXsComms.GetModbusTelemetryAsync(device, device.FirmwareVersion, device.ByteOrder);                    
                    // A reading is stored only when it is non-null and logging was requested at
                    // start. Alarm processing below runs either way.
                    if (device.LatestTelemetry != null && _logData)
                        await _telemetryService.InsertAsync(device.SerNo, device.LatestTelemetry);

                    // process any triggered alarms
                    ITelemetry telemetry = device.LatestTelemetry;
                    // The live alarms worked out from this reading and the device's sensor alarms
                    // are merged with the device's current live alarms. The tuple's three lists
                    // are then handled below as new alarms (saved and possibly emailed), kept
                    // alarms (the device's new live set) and ended alarms (updated in storage).
                    Tuple<List<Alarm>, List<Alarm>, List<Alarm>> alarms = _processSensorAlarmService.ProcessExistingAlarms(device.LiveAlarms, (List<Alarm>)_processSensorAlarmService.ProcessLiveAlarms(ref telemetry, device.SensorAlarms));

                    if (alarms != null)
                    {
                        // save any new alarms
                        if (alarms.Item1 != null && alarms.Item1.Count > 0)
                        {
                            _logger.LogInformation("Saving {Count} new alarms", alarms.Item1.Count);
                            await _alarmService.SaveAsync(alarms.Item1);
                            // When enabled, one message per new alarm goes to the device's single
                            // email address.
                            if (device.EmailAlerts)
                                foreach (var alarm in alarms.Item1)
                                    await _emailService.SendMessageAsync(new List<string> { device.EmailAddress }, $"Alarm: {device.Name} ({device.SerNo}) {alarm.SensorName}", _emailService.CreateAlarmHtml(alarm, device));
                        }


                        // keep existing alarms
                        _logger.LogInformation("Existing alarms = {Count}", alarms.Item2.Count);
                        device.LiveAlarms = alarms.Item2;
                        // Appending here across the device loop lets Alarms show every ongoing
                        // alarm from this poll, for all devices.
                        _triggeredAlarms.AddRange(alarms.Item2);

                        // end any alarms
                        if (alarms.Item3 != null && alarms.Item3.Count > 0)
                        {
                            _logger.LogInformation("Completed {Count} alarms", alarms.Item3.Count);
                            foreach(var end in alarms.Item3)
                                await _alarmService.UpdateAsync(end);
                        }
                    }
                }
                // Published only after every device has been polled; an exception from any device
                // skips the remaining devices and this publish.
                _messageHub.Publish(new Tuple<List<IDevice>, List<ISensor>>(_devices, _sensors));
            }
            catch (Exception ex)
            {
                AddDebugData($"Error getting the live telemetry data: {ex.Message}.");
                _logger.LogError(ex, nameof(GetLiveDataAsync));
                throw;
            }
        }
        // Disposes of objects here if needed.
        public void Dispose()
        {
            // Only the timer is disposed here.
            _loggingTimer.Dispose();
        }
        // Update alarms with the latest telemetry data.
        private async Task UpdateAlarmsAsync()
        {
            try
            {
                foreach (IDevice device in _devices)
                {
                    if (device.LiveAlarms.Count > 0)
                    {
                        foreach (Alarm alarm in device.LiveAlarms)
                        {
                            _logger.LogInformation("Completed alarm {Sensor}", alarm.SensorName);
                            // Every alarm still live is closed with the current UTC time and
                            // written back. The device's LiveAlarms lists are not cleared here.
                            alarm.EndTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
                            await _alarmService.UpdateAsync(alarm);
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AddDebugData($"Error updating the alarms: {ex.Message}.");
                _logger.LogError(ex, nameof(UpdateAlarmsAsync));
                throw;
            }
        }
        // Used for adding debug lines to the list so the user can see what is happening with the service.
        private void AddDebugData(string data)
        {
            try
            {
                // For example, the eleventh line added lands at index 0, the count becomes 11, and
                // the oldest line at index 10 is removed, so ten lines remain.
                _debugData.Insert(0, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {data}");
                if (_debugData.Count > 10)
                {
                    _debugData.RemoveAt(10);
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                throw;
            }
        }
    }
}
