/*
 * Lists the commands a task may carry; the converter reads each by name or by its position number.
 */
using System.Text.Json.Serialization;

namespace IxlaTo.Enums;

/// <summary>
/// The command of a pre or post task in INSTALL_INSTRUCTIONS.json.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<TaskType>))]
public enum TaskType
{
    move_file,
    move_folder,
    delete_folder,
    copy_folder,
    copy_file,
    new_file,
    new_folder,
    delete_file,
    wait_task,
    /// <summary>
    /// Numbers follow the order of declaration, so an entry inserted here would renumber size_file
    /// and everything after it in JSON that uses numbers.
    /// </summary>
    unknown,
    size_file,
    search_binary,
    run_file,
    wait_proccess_finnish,
    wait_user_input,
    decopress_file_zip,
    write_binary_bytes,
    write_binary_int16,
    write_binary_int32,
    write_binary_int64,
    write_binary_uint16,
    write_binary_uint32,
    write_binary_uint64,
    write_binary_string,
    write_binary_wstring
}
