/*
 * Declares local COM interop types for Outlook that match the Outlook object library by GUID and
 * TypeIdentifier, so they can stand in for the library's own types at run time. Only the enum
 * values and interface members declared here can be called through them. Each interface member
 * carries a DispId, which selects the Outlook method or property behind it. Object parameters
 * marked UnmanagedType.Struct are passed as COM VARIANTs, and string parameters marked BStr are
 * passed as BSTRs.
 */
namespace Microsoft.Office.Interop.Outlook
{
    #region enums

    /// <summary>Specifies the type of the Outlook Item class.</summary>
    [System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
      /// <summary>
      /// The implicit values run from 0 (olMailItem) to 7 (olDistributionListItem). They cross the
      /// COM boundary as plain integers, so their order must stay as it is.
      /// </summary>
      olMailItem,
      olAppointmentItem,
      olContactItem,
      olTaskItem,
      olJournalItem,
      olNoteItem,
      olPostItem,
      olDistributionListItem,
      /// <summary>
      /// The values jump from 7 to 11 here, so these two members need their explicit numbers.
      /// </summary>
      olMobileItemSMS = 11,
      olMobileItemMMS = 12,
    }

    #endregion

    #region interfaces

    /// <summary>
    /// Because of DefaultMember("Item"), the default member of this collection is named Item.
    /// </summary>
    [System.Runtime.InteropServices.Guid("0006303C-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface Attachments :
      System.Collections.IEnumerable
    {
        /// <summary>
        /// Only Source is required. Type, Position and DisplayName are optional VARIANT arguments
        /// that may be omitted. The new attachment comes back as an interface pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispId(101)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Attachment Add([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.In] object Source, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.In] object Type, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.In] object Position, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.In] object DisplayName);
    }

    [System.Runtime.InteropServices.Guid("00063045-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface Recipient
    {
        /// <summary>
        /// The getter and the setter share one DispId, because COM tells a property read from a
        /// write by the kind of call, not by the id.
        /// </summary>
        int Type { [System.Runtime.InteropServices.DispId(3093)] get; [System.Runtime.InteropServices.DispId(3093)] [param: System.Runtime.InteropServices.In] set; }
    }

    [System.Runtime.InteropServices.Guid("0006303B-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface Recipients :
      System.Collections.IEnumerable
    {
        /// <summary>
        /// Adds a recipient by display name or address, passed as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(111)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Recipient Add([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In] string Name);

        /// <summary>
        /// Returns true only when Outlook can resolve every recipient in the collection.
        /// </summary>
        [System.Runtime.InteropServices.DispId(126)]
        bool ResolveAll();
    }

    [System.Runtime.InteropServices.Guid("00063005-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface _Inspector
    {
        /// <summary>
        /// Modal is an optional VARIANT, so callers may leave it out.
        /// </summary>
        [System.Runtime.InteropServices.DispId(8452)]
        void Display([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.In] object Modal);
    }

    #endregion
}
