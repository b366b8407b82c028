/*
 * Two background threads move serial data into a shared buffer stream and raise events. The read
 * thread polls the port, reads whatever bytes are waiting as one array, and queues it. The polling
 * thread takes arrays from the queue, appends them to the buffer stream, and raises DataAvailable
 * when IsReadEvent accepts the stream. It raises NoActivity after a two-second wait with no data.
 * Both threads stop on the shared IsClosing flag, which Dispose or any failure sets, so an
 * instance can be opened only once.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Common;
using Common.Interfaces;

using Devices.Common.Interfaces.Devices;

namespace Devices.Communication.PC.Devices.Serial
{
    public class SerialPortDeviceDedicatedThreadObserver : ISerialObserver, IDisposable
    {
        /// <summary>
        /// Checked after each chunk is written to the buffer stream; the default accepts every
        /// chunk.
        /// </summary>
        public Func<TypewriterMemoryStream, bool> IsReadEvent = _ => true;
        /// <summary>
        /// Milliseconds the read thread sleeps when the port reports no waiting bytes.
        /// </summary>
        private const int MAX_WAIT_BETWEEN_POLLS = 5;
        protected IDeviceDetails _Details;
        
        /// <summary>
        /// Volatile so that a stop set by Dispose or by a failing thread is seen by both loops.
        /// </summary>
        volatile bool IsClosing;
        Thread ReadThread;
        Thread PollingThread;
        readonly SerialPort Port;
        readonly TypewriterMemoryStream BufferStream;
        /// <summary>
        /// Hands arrays from the read thread to the polling thread, so only the polling thread
        /// writes BufferStream.
        /// </summary>
        readonly BlockingCollection<byte[]> internalDataQueue;
        readonly object locker = new object();

        public virtual IDeviceDetails Details
        {
            // Creates default details on first read when none were assigned.
            get { return _Details ?? (_Details = new SerialPortDeviceDetails()); }
            set { _Details = value; }
        }

        public event DataAvailableDelegate DataAvailable;
        public event DataAvailableDelegate NoActivity;

        bool _disposed;

        public SerialPortDeviceDedicatedThreadObserver(SerialPort serialPort, TypewriterMemoryStream bufferStream, ILog logger)
        {
            Port = serialPort;
            BufferStream = bufferStream;
            internalDataQueue = new BlockingCollection<byte[]>();
            IsClosing = false;
            ReadThread = null;
            PollingThread = null;
        }

        public void Open(ILog logger)
        {
            // A closed or disposed observer cannot be reopened, because its stop flag stays set.
            if (IsClosing || _disposed)
            {
                throw new ObjectDisposedException(ToString());
            }

            // ReadThread is set by the first Open, so a second call is rejected.
            if (ReadThread != null)
            {
                throw new System.IO.IOException("Comm port is Already open");
            }

            // CONTINUOUSLY READ INPUT BYTES AND CREATE ARRAYS FROM THEM
            ReadThread = new Thread(() =>
            {
                byte[] readBytes = null;
                int totalSingleRead;
                int bytesToRead;
                while (!IsClosing)
                {
                    try
                    {
                        // Caps one chunk at the stream's capacity; for example, with 5000 bytes
                        // waiting and a capacity of 4096, this pass reads 4096 and the next pass
                        // reads the remaining 904.
                        bytesToRead = Math.Min(Port.BytesToRead, BufferStream.Capacity);

                        if (bytesToRead > 0)
                        {
                            readBytes = new byte[bytesToRead];
                            // Port.Read can return fewer bytes than requested, so the write offset
                            // moves forward by what has been read until the chunk is full.
                            while (bytesToRead > 0)
                            {
                                totalSingleRead = Port.Read(readBytes, readBytes.Length - bytesToRead, bytesToRead);
                                // On a short read, the array is cut down to the bytes received;
                                // for example, if 10 were reported and 6 were read, a 6-byte array
                                // is queued.
                                if (totalSingleRead <= 0)
                                {
                                    logger.Warn("Device.ReadThread", string.Format("Serial port read less than reported avaialable data.  Read {0} of {1} reported available", readBytes.Length - bytesToRead, readBytes.Length));
                                    byte[] mybuffer = new byte[readBytes.Length - bytesToRead];
                                    Array.Copy(readBytes, 0, mybuffer, 0, mybuffer.Length);
                                    readBytes = mybuffer;
                                    break;
                                }

                                bytesToRead -= totalSingleRead;
                            }

                            // After queuing, readBytes is cleared so the next chunk gets a new
                            // array.
                            internalDataQueue.TryAdd(readBytes);
                            readBytes = null;
                        }
                        else
                        {
                            // Avoids busy-spinning while the port is idle.
                            Thread.Sleep(MAX_WAIT_BETWEEN_POLLS);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.ExceptionReport(e, "DataReadingLoop loop failed");
                        // Stops this loop and, through the shared flag, the polling loop too.
                        IsClosing = true;
                    }
                }
            });
            
            PollingThread = new Thread(() =>
            {
                    try
                    {
                        while (!IsClosing)
                        {
                            // Waits up to 2000 ms; a timeout counts as a period of no activity.
                            if (internalDataQueue.TryTake(out byte[] buffer, 2000))
                            {
                                BufferStream.Write(buffer, 0, buffer.Length);
                                logger.Diag("Device.ReadThread", "Rx avail={0}, tid {1}", buffer.Length, Thread.CurrentThread.ManagedThreadId);
                                // When the predicate rejects, the chunk stays written to the
                                // stream but no event is raised.
                                if (IsReadEvent(BufferStream))
                                    RaiseDataAvailable();
                            }
                            else
                            {
                                // Repeats about every two seconds for as long as no data arrives.
                                RaiseNoActivity();
                            }
                        }                        
                    }
                    catch (Exception e)
                    {
                        logger.ExceptionReport(e, "DataPollingLoop failed");
                        IsClosing = true;
                    }
            });

            // The consumer starts before the producer. Background threads do not keep the process
            // alive.
            PollingThread.IsBackground = true;
            PollingThread.Start();

            ReadThread.IsBackground = true;
            ReadThread.Start();
        }

        public void Close()
        {
            // Close is the same as disposal, so a closed observer cannot be opened again.
            this.Dispose();
        }

        protected void RaiseDataAvailable()
        {
            lock (locker)
            {
                DataAvailable?.Invoke();
            }
        }

        protected void RaiseNoActivity()
        {
            lock (locker)
            {
                NoActivity?.Invoke();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Setting the flag makes both loops leave at their next check.
                    IsClosing = true;
                    internalDataQueue.CompleteAdding();
                    System.Threading.Thread.Yield();

                    // Throws away chunks that were queued but not yet written to the buffer
                    // stream.
                    while (internalDataQueue.TryTake(out byte[] b))
                    {
                    }

                    if (ReadThread != null)
                    {
                        // Each join waits at most 2000 ms; a thread still running after that is
                        // not waited for further.
                        ReadThread.Join(2000);
                    }

                    if (PollingThread != null)
                    {
                        PollingThread.Join(2000);
                    }

                    internalDataQueue.Dispose();
                }
            }

            // Set even when disposing is false, so any later Open throws.
            _disposed = true;
        }

    }
}
