/*
 * Holds identification data for one graphics adapter and classifies it by looking up its device ID
 * in fixed tables kept for each vendor. The identification members are plain get/set pairs filled
 * by the caller, and gpuId joins the vendor and device IDs into a text key. The three
 * classification properties read only vendor_id and device_id, and they build their tables again
 * on every read. For the vendor IDs they check, every entry in isMostPoorGPU's tables also appears
 * in isPoorGPU's, and every isExtremePoorGPU entry appears in both, so the checks nest. An
 * unlisted vendor counts as poor, but not as most or extreme poor.
 */
using System;

namespace melvimex {
public class DrawingGPUInfo {
    /// <summary>
    /// Backing fields for the plain properties below. Nothing here validates or converts the values
    /// that are assigned.
    /// </summary>
    private string gpu_name;
    private string gpu_description;
    private string device_name;
    private Int64 driver_version;
    private uint vendor_id;
    private uint device_id;
    private uint sub_sys_id;
    /// <summary>
    /// Typed as ValueType, so any struct assigned here is boxed and returned as that boxed object.
    /// Callers must cast back to the type they stored.
    /// </summary>
    private ValueType device_identifier;
    private bool is_WHQL_driver;
    private ValueType WHQL_date;

    public string name {
        get {
            return gpu_name;
        }
        set {
            gpu_name = value;
        }
    }

    public string description {
        get {
            return gpu_description;
        }
        set {
            gpu_description = value;
        }
    }

    public string deviceName {
        get {
            return device_name;
        }
        set {
            device_name = value;
        }
    }

    public Int64 driverVersion {
        get {
            return driver_version;
        }
        set {
            driver_version = value;
        }
    }

    public uint vendorId {
        get {
            return vendor_id;
        }
        set {
            vendor_id = value;
        }
    }

    public uint deviceId {
        get {
            return device_id;
        }
        set {
            device_id = value;
        }
    }

    public uint subSysId {
        get {
            return sub_sys_id;
        }
        set {
            sub_sys_id = value;
        }
    }

    /// <summary>
    /// Formats both IDs in decimal, joined by a hyphen: vendor 16 and device 32 give "16-32".
    /// </summary>
    public string gpuId {
        get {
            return string.Format("{0}-{1}", vendor_id, device_id);
        }
    }

    public ValueType deviceIdentifier {
        get {
            return device_identifier;
        }
        set {
            device_identifier = value;
        }
    }
    public bool isWHQLDriver {
        get {
            return is_WHQL_driver;
        }
        set {
            is_WHQL_driver = value;
        }
    }

    public ValueType WHQLDate {
        get {
            return WHQL_date;
        }
        set {
            WHQL_date = value;
        }
    }

    /// <summary>
    /// True only when vendor_id is 0x8086 and device_id is in the table. Any other vendor, or an
    /// unlisted device, gives false. The table is rebuilt on each read and searched linearly, and
    /// an entry listed twice does not change the result.
    /// </summary>
    public bool isExtremePoorGPU {
        get {
            //
            // VendorIDが0x8086のDevice
            //
            if (0x8086 == vendor_id) {
                uint[] extremePoorGPU_8086 = new uint[]{
                    0x2582, 0x2782, 0x2592, 0x2792, 0x2772, 0x2776, 0x27A2, 0x27A6,
                    0x27AE, 0x2972, 0x2973, 0x2992, 0x2993, 0x4102, 0x8108, 0x8109,
                    0x27A0, 0x2888, 0x2582, 0x29A0, 0x29A1
                    };
                // Array.IndexOf returns -1 when device_id is absent, so the 0 <= idx test is the
                // membership check.
                int idx = Array.IndexOf(extremePoorGPU_8086, device_id);
                if (0 <= idx) {
                   return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Checks three vendor IDs, each against its own table. A listed vendor with an unlisted device
    /// gives false, and a vendor outside the three also ends in false. Any device true for
    /// isExtremePoorGPU is true here as well.
    /// </summary>
    public bool isMostPoorGPU {
        get {
            //
            // VendorIDが0x8086のDevice
            //
            if (0x8086 == vendor_id) {
                uint[] mostPoorGPU_8086 = new uint[]{
                    0x2582, 0x2782, 0x2592, 0x2792, 0x2772, 0x2776, 0x27A2, 0x27A6,
                    0x27AE, 0x29D2, 0x29D3, 0x29B2, 0x29B3, 0x29C2, 0x29C3, 0xA001,
                    0xA002, 0xA011, 0xA012, 0x2972, 0x2973, 0x2992, 0x2993, 0x4102,
                    0x8108, 0x8109, 0x27A0, 0x2888, 0x2582, 0x29A0, 0x29A1, 0x2825
                    };
               int idx = Array.IndexOf(mostPoorGPU_8086, device_id);
                if (0 <= idx) {
                   return true;
                }
                // Returning here keeps a 0x8086 device out of the later vendor branches.
                return false;
            }

            //
            // VendorIDが0x10DEのDevice
            //
            if (0x10DE == vendor_id) {
                uint[] mostPoorGPU_10DE = new uint[]{
                    0x146, 0x14F, 0x161, 0x162, 0x163, 0x165, 0x166, 0x167,
                    0x168, 0x169, 0x16A, 0x1D7, 0x1D8, 0x221, 0x222, 0x240,
                    0x241, 0x242, 0x244, 0x245, 0x247, 0x264, 0x320, 0x321,
                    0x322, 0x323, 0x324, 0x325, 0x327, 0x328, 0x32C, 0x32D,
                    0x3D0, 0x3D2, 0x3D5, 0x3D6, 0x3EF, 0x3F0, 0x42E, 0x531,
                    0x533, 0x53A, 0x53B, 0x53E, 0x6EB, 0x6EC, 0x6EF, 0x7E0,
                    0x7E1, 0x7E2, 0x7E3, 0x7E5, 0x844, 0x845, 0x848, 0x849,
                    0x84B, 0x84F, 0x86F, 0x876, 0x87D, 0x87F
                };
               int idx = Array.IndexOf(mostPoorGPU_10DE, device_id);
                if (0 <= idx) {
                    return true;
                }
                return false;
            }

            //
            // VendorIDが0x1002のDevice
            //
            if (0x1002==vendor_id) {
                // These entries are written in decimal, unlike the hex tables above. IndexOf
                // compares numeric values, so the notation does not affect the match.
                uint[] mostPoorGPU_1002 = new uint[]{
                    16694u, // 'unknown' or 'ignore'  (Radeon X1550)
                    16695u, // 'unknown' or 'ignore'  (Radeon X1550)
                    17206u, // 'unknown' or 'ignore'  (Radeon Xpress 1200)
                    17207u, // 'unknown' or 'ignore'  (Radeon Xpress R690)
                    17463u, // 'unknown' or 'ignore'  (Radeon X1600)
                    20050u, // 'unknown' or 'ignore'  (Radeon X1700)
                    20054u, // 'unknown' or 'ignore'  (Radeon X1700 Mobility)
                    20069u, // 'unknown' or 'ignore'  (Radeon HD 2400)
                    20070u, // 'unknown' or 'ignore'  (Radeon HD 2400 Mobility)
                    20081u, // 'unknown' or 'ignore'  (Radeon HD 2400)
                    21591u, // 'unknown' or 'ignore'  (Radeon HD 2600 SE AGP)
                    21600u, // 'unknown' or 'ignore'  (Radeon HD 2600)
                    22612u, // 'unknown' or 'ignore'  ()
                    22644u, // 'unknown' or 'ignore'  (Radeon HD 2600 Mobility)
                    22868u, // 'unknown' or 'ignore'  (Radeon HD 2400)
                    22869u, // 'unknown' or 'ignore'
                    22900u, // 'unknown' or 'ignore'  (Radeon HD 2400)
                    22901u, // 'unknown' or 'ignore'  (Radeon HD 2400)
                    23091u, // 'unknown' or 'ignore'  (Radeon HD 2900 XT)
                    23105u, // 'unknown' or 'ignore'  (Radeon HD 3850)
                    23106u, // 'unknown' or 'ignore'  (Radeon HD 3850)
                    23107u, // 'unknown' or 'ignore'  (Radeon HD 3870 X2)
                    23137u, // 'unknown' or 'ignore'  (Radeon HD 3650)
                    23138u, // 'unknown' or 'ignore'  (Radeon HD 3670)
                    23139u, // 'unknown' or 'ignore'  (Radeon HD 3650)
                    23392u, // 'unknown' or 'ignore'  (Radeon HD 3450)
                    31006u, // 'unknown' or 'ignore'  (Radeon Xpress 200M)
                    31007u, // 'unknown' or 'ignore'  (Radoon Xpress 1100)
                    31039u, // 'unknown' or 'ignore'  (Radeon HD 2350)
                    31041u, // 'unknown' or 'ignore'  (Radeon HD 2400 Mobility)
                    31042u, // 'unknown' or 'ignore'  (Radeon HD 2400 Mobility)
                    31086u, // 'unknown' or 'ignore'  (Radeon HD 2450)
                };
               // This branch has no false return of its own; a miss falls through to the final
               // false, with the same result as the other branches.
               int idx = Array.IndexOf(mostPoorGPU_1002, device_id);
                if (0 <= idx) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Uses the same lookup pattern as isMostPoorGPU with larger tables, but a vendor outside the
    /// three checked ones returns true. Only a device from a checked vendor that is absent from
    /// that vendor's table gives false. Because each table here contains all of isMostPoorGPU's
    /// entries for the same vendor, a true from isMostPoorGPU always means true here.
    /// </summary>
    public bool isPoorGPU {
        get {
            //
            // VendorIDが0x8086のDevice
            //
            if (0x8086 == vendor_id) {
                uint[] poorGPU_8086 = new uint[]{
                    0x2582, 0x2782, 0x2592, 0x2792, 0x2772, 0x2776, 0x27A2, 0x27A6,
                    0x27AE, 0x29D2, 0x29D3, 0x29B2, 0x29B3, 0x29C2, 0x29C3, 0xA001,
                    0xA002, 0xA011, 0xA012, 0x2972, 0x2973, 0x2992, 0x2993, 0x29A2,
                    0x29A3, 0x2982, 0x2983, 0x2A02, 0x2A03, 0x2A12, 0x2A13, 0x2E42,
                    0x2E43, 0x2E92, 0x2E93, 0x2E12, 0x2E13, 0x2E32, 0x2E33, 0x2E22,
                    0x2E23, 0x2A42, 0x2A43, 0x0042, 0x0046, 0x0BE0, 0x0BE1, 0x0BE2,
                    0x0BE3, 0x4102, 0x8108, 0x8109, 0x27A0, 0x2888, 0x2582, 0x29A0,
                    0x29A1, 0x2825
                   };
               int idx = Array.IndexOf(poorGPU_8086, device_id);
                if (0 <= idx) {
                   return true;
                }
                return false;
            }

            //
            // VendorIDが0x10DEのDevice
            //
            if (0x10DE == vendor_id) {
                // Each branch returns on both hit and miss, so at most one vendor table is
                // searched per read.
                uint[] poorGPU_10DE = new uint[]{
                    0xF1, 0xF2, 0xF4, 0xFA, 0xFC, 0x140, 0x141, 0x142,
                    0x143, 0x144, 0x145, 0x146, 0x147, 0x148, 0x149, 0x14F,
                    0x160, 0x161, 0x162, 0x163, 0x165, 0x166, 0x167, 0x168,
                    0x169, 0x16A, 0x1D0, 0x1D1, 0x1D2, 0x1D3, 0x1D5, 0x1D7,
                    0x1D8, 0x1DD, 0x1DF, 0x221, 0x222, 0x240, 0x241, 0x242,
                    0x244, 0x245, 0x247, 0x264, 0x2A0, 0x2E0, 0x2E1, 0x2E2,
                    0x311, 0x312, 0x314, 0x31A, 0x31B, 0x320, 0x321, 0x322,
                    0x323, 0x324, 0x325, 0x326, 0x327, 0x328, 0x32C, 0x32D,
                    0x341, 0x342, 0x343, 0x344, 0x347, 0x348, 0x34E, 0x38B,
                    0x390, 0x391, 0x392, 0x393, 0x394, 0x395, 0x398, 0x3D0,
                    0x3D2, 0x3D5, 0x3D6, 0x3EF, 0x3F0, 0x404, 0x405, 0x406,
                    0x407, 0x40C, 0x40F, 0x420, 0x421, 0x422, 0x423, 0x424,
                    0x426, 0x427, 0x428, 0x42D, 0x42E, 0x531, 0x533, 0x53A,
                    0x53B, 0x53E, 0x610, 0x615, 0x640, 0x641, 0x642, 0x643,
                    0x644, 0x645, 0x646, 0x6E0, 0x6E1, 0x6E2, 0x6E3, 0x6E4,
                    0x6E5, 0x6E7, 0x6E8, 0x6E9, 0x6EB, 0x6EC, 0x6EF, 0x7E0,
                    0x7E1, 0x7E2, 0x7E3, 0x7E5, 0x844, 0x845, 0x848, 0x849,
                    0x84B, 0x84F, 0x860, 0x861, 0x863, 0x864, 0x865, 0x866,
                    0x86A, 0x86C, 0x86D, 0x86F, 0x871, 0x876, 0x87D, 0x87F,
                    0xA22, 0xA65, 0xA66, 0xA75, 0x10C3
                };
                int idx = Array.IndexOf(poorGPU_10DE, device_id);
                if (0 <= idx) {
                    return true;
                }
                return false;
            }

            //
            // VendorIDが0x1002のDevice
            //
            if (0x1002==vendor_id) {
                // Every decimal ID that isMostPoorGPU lists for this vendor also appears here,
                // which keeps the nesting between the two properties.
                uint[] poorGPU_1002 = new uint[]{
                    4163, 12624, 12626, 15952, 15984, 16694, 16695, 16708,
                    16710, 16712, 16713, 16720, 16721, 16722, 16723, 16725,
                    16740, 16742, 16744, 16745, 16752, 16753, 16754, 16755,
                    17206, 17207, 17264, 17463, 19022, 20036, 20037, 20038,
                    20040, 20041, 20042, 20048, 20049, 20050, 20054, 20068,
                    20069, 20070, 20072, 20073, 20074, 20081, 20805, 20806,
                    20807, 20844, 21591, 21600, 21601, 21602, 22095, 22098,
                    22099, 22103, 22131, 22135, 22612, 22644, 22868, 22869,
                    22900, 22901, 23091, 23105, 23106, 23107, 23137, 23138,
                    23139, 23392, 23394, 23395, 23408, 23410, 23411, 24138,
                    24139, 24140, 24141, 24143, 24170, 24171, 24172, 24173,
                    24175, 26848, 26852, 26873, 28992, 28994, 28995, 28997,
                    28998, 28999, 29001, 29002, 29003, 29004, 29005, 29006,
                    29022, 29023, 29024, 29026, 29027, 29030, 29031, 29037,
                    29038, 29054, 29055, 29056, 29057, 29059, 29062, 29063,
                    29064, 29066, 29067, 29068, 29069, 29071, 29075, 29078,
                    29087, 29088, 29089, 29091, 29095, 29103, 29107, 29120,
                    29121, 29122, 29123, 29125, 29126, 29127, 29133, 29134,
                    29141, 29142, 29150, 29152, 29153, 29154, 29155, 29158,
                    29159, 29165, 29166, 29200, 29201, 29329, 29331, 29361,
                    29363, 31006, 31007, 31039, 31041, 31042, 31086, 38023,
                    38031, 38065, 38081, 38083, 38084, 38085, 38087, 38088,
                    38089, 38091, 38092, 38209, 38222, 38223, 38226, 38227,
                    38229, 38273, 38281, 38336, 38338, 38340, 38341, 38342,
                    38343, 38345, 38416, 38417, 38418, 38419, 38420, 38422,
                    38466, 38468, 38471, 38472, 38672, 38673, 38674, 38675,
                    38676, 38677, 38914, 38916, 38918, 38919, 43521, 43536,
                    43560
                };
                int idx = Array.IndexOf(poorGPU_1002, device_id);
                if (0 <= idx) {
                    return true;
                }
                return false;
            }
            // 上記以外のVendorIDのDevice
            return true;
        }
    }

}
}
