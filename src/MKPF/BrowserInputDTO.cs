/*
 * Holds a request from the browser side as a data contract of seven string members, serialized in
 * the declared order.
 */
using System;
using System.Runtime.Serialization;

namespace MKPF
{
    [DataContract]
    class BrowserInputDTO
    {
        /// <summary>
        /// No Name is given, so each member goes over the wire under its property name in this
        /// lowercase form.
        /// </summary>
        [ DataMember( Order=1 ) ]
        public String className { get; set; }

        [ DataMember( Order=2 ) ]
        public String methodName { get; set; }

        [ DataMember( Order=3 ) ]
        public String sessionId { get; set; }

        [ DataMember( Order=4 ) ]
        public String token { get; set; }

        [ DataMember( Order=5 ) ]
        public String signatureTarget { get; set; }

        [ DataMember( Order=6 ) ]
        public String mode { get; set; }

        [ DataMember( Order=7 ) ]
        public String randomNum { get; set; }
    }
}
