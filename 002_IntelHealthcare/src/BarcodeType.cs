/*
 * Names the barcode symbologies exchanged with the native reader library as integer codes.
 * BarcodeReader passes arrays of these values to and from native calls, and casts each scanned
 * type code straight to this enum, so an unlisted code yields an unnamed value.
 */
namespace Intel.Healthcare
{
    public enum BarcodeType
    {
        Unknown = 0,
        Code39 = 100,
        Telepen = 200,
        Code128 = 300,
        CodeOne = 400,
        EAN_UPC = 500,
        Codabar = 600,
        Code93 = 700,
        Code11 = 800,
        Interleaved2of5 = 900,
        Code16K = 1100,
        PDF417 = 1200,
        MSI = 1300,
        Anker = 1400,
        Codablock = 1500,
        PlesseyCode = 1600,
        QRCode = 1700,
        Straight2of5TwoBar = 1800,
        Straight2of5ThreeBar = 1900,
        Code49 = 2000,
        MaxiCode = 2100,
        OtherBarCode = 2400,
        SystemExpansion = 2500,
        NonbarCode = 2600,
        ChannelCode = 2900,
        DataMatrix = 3000,
        RSS = 3100,
        OCR = 4100,
        PosiCode = 4200,
        SuperCode = 4500,
        Ultracode = 4700,
        AztecCode = 5200
    }
}
