/*
 * Pairs a byte array with a parameter object, both set by the constructor.
 */
namespace common {
    public class RSAOption {

        public byte[] data;
        public object param;

        public RSAOption (byte[] data, object param)
        {
            this.data = data;
            this.param = param;
        }
    }
}
