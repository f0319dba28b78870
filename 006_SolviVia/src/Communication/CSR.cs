using System;


namespace SolviVia.Communication
{
    /// <summary>
    /// Control-Status Registers(CSR). Local memory set for Communication with
    /// SolviVia devices.
    /// </summary>
    public class CSR
    {
        #region CSR Data Persistance
        /// <summary>
        /// Every access locks on SyncRoot, so readers and writers on different threads never see a
        /// half-copied span.
        /// </summary>
        internal byte[] csr_buffer;
        

        public CSR()
        {
            // With no size given, the buffer is 240 bytes.
            csr_buffer = new byte[240];
        }

        public CSR(int size)
        {
            csr_buffer = new byte[size];
        }
        #endregion
        #region Setting Data "OutOfRole"
        public void CSR_SetData(uint addr, byte[] data)
        {
            uint i;
            lock (csr_buffer.SyncRoot)
            {
                // A write that runs past the end throws IndexOutOfRangeException. Bytes before the
                // failing index are already stored.
                for (i = 0; i < data.Length; i++)
                {
                    csr_buffer[addr + i] = data[i];
                }
            }

        }

        public void CSR_SetData(uint addr, byte[] data, int offset, int len)
        {
            uint i;
            lock (csr_buffer.SyncRoot)
            {
                // The exception is swallowed, so an overlong write stores only the part that fits.
                // For example, in a 240-byte buffer, 4 bytes at addr 238 keep the first 2 and drop
                // the rest.
                try
                {
                    for (i = 0; i < len; i++)
                    {
                        csr_buffer[addr + i] = data[offset + i];
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    //do nothing... I'm sure this is happening in multiplexed systems
                    //where there is no clean way of keping track of length before sending
                    //a CSR header.
                    //This means the data in the CSR buffer is now questionable.
                }
            }
        }

        #endregion
        #region Setting Data "In-Role"
        /// <summary>
        /// Sets the next byte in the CSR.
        /// </summary>
        public void CSR_SetData(ref uint addr, byte val)
        {
            // Each typed setter stores the value in machine byte order, the wider ones with
            // BitConverter. It then advances addr past the value, so the next call continues at
            // the following field.
            CSR_SetData(addr, new byte[] { val });
            ++addr;
        }

        public void CSR_SetData(ref uint addr, Int16 val)
        {
            CSR_SetData(addr, BitConverter.GetBytes(val));
            addr += 2;
        }

        public void CSR_SetData(ref uint addr, UInt16 val)
        {
            CSR_SetData(addr, BitConverter.GetBytes(val));
            addr += 2;
        }

        public void CSR_SetData(ref uint addr, Int32 val)
        {
            CSR_SetData(addr, BitConverter.GetBytes(val));
            addr += 4;
        }

        public void CSR_SetData(ref uint addr, UInt32 val)
        {
            CSR_SetData(addr, BitConverter.GetBytes(val));
            addr += 4;
        }
        #endregion

        #region Getting Data "In-Role"
        public UInt16 CSR_Get_UInt16(ref uint addr)
        {
            UInt16 val;
            // The reader uses BitConverter byte order, matching the setters. It throws if fewer
            // than 2 bytes remain at addr.
            lock (csr_buffer.SyncRoot) val = BitConverter.ToUInt16(csr_buffer, (int)addr);
            addr += 2;
            return val;

        }
        public Int16 CSR_Get_Int16(ref uint addr)
        {
            Int16 val;
            lock (csr_buffer.SyncRoot) val = BitConverter.ToInt16(csr_buffer, (int)addr);
            addr += 2;
            return val;
        }

        public UInt32 CSR_Get_UInt32(ref uint addr)
        {
            UInt32 val;
            lock (csr_buffer.SyncRoot) val = BitConverter.ToUInt32(csr_buffer, (int)addr);
            addr += 4;
            return val;
        }
        public Int32 CSR_Get_Int32(ref uint addr)
        {
            Int32 val;
            lock (csr_buffer.SyncRoot) val = BitConverter.ToInt32(csr_buffer, (int)addr);
            addr += 4;
            return val;
        }

        #endregion


        #region Getting Data "OutOfRole"
        public byte CSR_GetByte(ref uint addr)
        {
            byte data;
            lock (csr_buffer.SyncRoot) data = csr_buffer[addr];
            ++addr;
            return data;
        }

        public byte[] CSR_GetDataCopy(uint addr, uint length)
        {

            // The copy is a new array, so later writes to the buffer do not change it. If addr
            // plus length goes past the end, this throws.
            byte[] data = new byte[length];
            uint i;
            lock (csr_buffer.SyncRoot)
            {
                for (i = 0; i < length; i++)
                {
                    data[i] = csr_buffer[i + addr];
                }
            }
            return data;
        }
        #endregion
    }
}
