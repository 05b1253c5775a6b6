/*
 * Defines a base archive that streams values in one direction, either loading or saving, chosen by
 * its flags. Every primitive Serialize overload and the stream queries do nothing or return -1
 * here, so a subclass must override them to read or write real data. The Rectangle, Rect2 and
 * operator helpers split compound values into those primitive calls. Because loading and saving
 * use the same call order, the fields must be serialized in the same sequence both ways.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using iBM_XNA;

namespace iBM_XNA
{
    public class Archive
    {
        /// <summary>
        /// Format version reported by Ver(); 0 after Reset() until SetVer or a subclass changes it.
        /// </summary>
        public UInt32 ArVer;
        public bool ArIsLoading;
        public bool ArIsSaving;
        public bool ArIsError;
        public bool ArIsCriticalError;
        public bool ArForceByteSwapping;
        public int ArMaxSerializeSize = 0;

        /// <summary>
        /// Copies Length bytes to or from V; a no-op here, so subclasses supply the real transfer.
        /// </summary>
        public virtual void Serialize(byte[] V, int Length){}
        public virtual void Serialize(ref byte V){}
        public virtual void Serialize(ref uint V){}
        public virtual void Serialize(ref int V){}
        public virtual void Serialize(ref ushort V){}
        public virtual void Serialize(ref short V){}
        public virtual void Serialize(ref string value){}
        public virtual void Serialize(ref HalfSingle value){}
        public virtual void Serialize(ref float value){}
        public virtual void Serialize(ref Color value){}
        
        /// <summary>
        /// The rectangle goes through the float overload in the order x, y, width, height, so a
        /// loaded stream must hold them in that order.
        /// </summary>
        public void Serialize(ref Rectangle r)
        {
            float width = (float)r.Width;
            float height = (float)r.Height;
            float x = (float)r.X;
            float y = (float)r.Y;
            Serialize(ref x);
            Serialize(ref y);
            Serialize(ref width);
            Serialize(ref height);
            // Only a load writes back to r, and the (int) casts drop any fraction, so a loaded
            // width of 12.7 becomes 12.
            if (IsLoading())
            {
                r.Width = (int)width;
                r.Height = (int)height;
                r.X = (int)x;
                r.Y = (int)y;
            }
        }

        /// <summary>
        /// Uses the same x, y, width, height order as the Rectangle overload, so both store an
        /// identical layout.
        /// </summary>
        public void Serialize(ref Rect2 r)
        {
            float width = r._size.X;
            float height = r._size.Y;
            float x = r._origin.X;
            float y = r._origin.Y;
            Serialize(ref x);
            Serialize(ref y);
            Serialize(ref width);
            Serialize(ref height);
            // The (int) casts drop fractions before the values go back into the float fields, so a
            // loaded 3.9 is stored as 3.0.
            if (IsLoading())
            {
                r._size.X = (int)width;
                r._size.Y = (int)height;
                r._origin.X = (int)x;
                r._origin.Y = (int)y;
            }
        }

        public virtual void CountBytes(UInt32 InNum, UInt32 InMax){}
        public virtual int Tell(){return -1;}
        public virtual int TotalSize(){return -1;}
        /// <summary>
        /// A Tell() result of -1 means the position is unknown, and AtEnd then reports false
        /// instead of comparing against TotalSize().
        /// </summary>
        public virtual bool AtEnd()
        {
	        int Current=Tell();
	        if( Current!=-1 )
	        {
		        if( Current >= TotalSize())
		        {
			        return true;
		        }
	        }
	        return false;
        }
        public virtual void Seek(int InPos){}
        public virtual void Flush(){}
        /// <summary>
        /// Close succeeds exactly when no error flag has been set.
        /// </summary>
        public virtual bool Close(){return !ArIsError;}
        public virtual bool GetError(){return ArIsError;}

        /// <summary>
        /// Reset sets every flag to false and both the version and the size limit to 0.
        /// </summary>
        public Archive()
        {
            Reset();
        }

        public UInt32 Ver()
        {
	        return ArVer;
        }

        public bool IsSaving()
        {
	        return ArIsSaving;
        }
        public bool IsLoading()
        {
	        return ArIsLoading;
        }
        public bool IsError()
        {
	        return ArIsError;
        }
        public bool IsCriticalError()
        {
	        return ArIsCriticalError;
        }
        public bool ForceByteSwapping()
        {
	        return ArForceByteSwapping;
        }
        public int GetMaxSerializeSize()
        {
	        return ArMaxSerializeSize;
        }

        public void SetVer(UInt32 InVer)
        {
	        ArVer = InVer;
        }
        public void SetByteSwapping( bool Enabled )
        {
	        ArForceByteSwapping = Enabled;
        }

        /// <summary>
        /// The base archive has no pending work, so closing is reported as finished and error-free.
        /// </summary>
        public virtual bool IsCloseComplete(ref bool bHasError)
        {
	        bHasError = false;
	        return true;
        }

        public static Archive operator &(Archive Ar, string B)
        {
            Ar.Serialize(ref B);
            return Ar;
        }

        public static Archive operator &(Archive ar, Vector2 v)
        {
            ar.Serialize(ref v.X);
            ar.Serialize(ref v.Y);
            return ar;
        }
        /// <summary>
        /// Streams the other archive's version number through this archive, so loading overwrites
        /// archive.ArVer.
        /// </summary>
        public static Archive operator &(Archive Ar, Archive archive)
        {
	        Ar.Serialize(ref archive.ArVer);
	        return Ar;
        }

        public void Reset()
        {
            ArVer = 0;
            ArIsLoading = false;
	        ArIsSaving = false;
	        ArIsError = false;
	        ArIsCriticalError = false;
	        ArForceByteSwapping = false;
	        ArMaxSerializeSize = 0;

        }
    };
}
