Serial,AX10003
Density,1.92
Date,Particles (15min),Particles (1hr),Particles (4hr),Particles (8hr),Particles (12hr),RCS (15min),RCS (1hr),RCS (4hr),RCS (8hr),RCS (12hr),Particles This Second,Rcs This Second,Flow 1,Flow 2,Sensor Voltage,Humidity,Temperature,Pressure,Laser State,Laser Error Flags,Laser Digital Temp,Laser RTD Temp,Laser Current,Laser Supply Voltage,Laser Monitoring Current,Laser Monitoring Voltage,Laser LDK,Laser TEC Flags,TEC Voltage,TEC Current
2023-11-20T14:00:00Z,1520,1480,NYA,NYA,NYA,0.05,0.04,NYA,NYA,NYA,12,0.01,1000,998,3301,41.5,22.3,14696,1,0,35.1,34.8,45,4998,120,512,1800,0,1200,310
2023-11-20T14:01:00Z,1534,1482,NYA,NYA,NYA,0.05,0.04,NYA,NYA,NYA,15,0.02,1001,997,3300,41.6,22.4,14695,1,0,35.2,34.9,45,4997,121,511,1801,0,1201,311
2023-11-20T14:02:00Z,1547,1485,NYA,NYA,NYA,0.06,0.04,NYA,NYA,NYA,18,0.02,999,999,3302,41.6,22.4,14697,1,0,35.2,34.9,46,4998,120,512,1799,0,1199,309
