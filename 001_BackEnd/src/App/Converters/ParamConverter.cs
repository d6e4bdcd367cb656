/*
 * Abstract base for converters that write and read one parameter value; RequestSigner passes a
 * jZMBBnsgOqUICKm6O3Y instance in a ParamConverter array to its value serializer.
 */
using System;
namespace App.Converters
{
    [H6iGViWYgxBsI8g9iu7.yyeyoPWquRtku0FLwaN]
    internal abstract class ParamConverter
    {
        public abstract void WriteParam(yQ4C2JOSE2f8hoqTkCv.SDimt0OXpICQB4H5doY writer, object value, mw96xiITCG1XqseGNJI.mRvf0rIQK9rCEwFp0Qk serializer);
        public abstract object ReadParam(VM2LpPx6ZF9p1QqBwYR.vBHaCFx4YMYa0VoywKk reader, System.Type objectType, object existingValue, mw96xiITCG1XqseGNJI.mRvf0rIQK9rCEwFp0Qk serializer);
        public abstract bool CanConvertType(Type objectType);

        /// <summary>
        /// Both directions default to true, so a subclass overrides only to turn one off.
        /// </summary>
        public virtual bool IsReadable()
        {
            return true;
        }

        public virtual bool IsWritable()
        {
            return true;
        }
    }
}
