/*
 * Routes each incoming client command to the callbacks registered for its exact runtime type. A
 * command that finds no valid callback is buffered, and the first callback later registered or
 * revalidated for that type receives the whole buffer. DeregisterCallback only marks an entry
 * invalid and queues it. Cleanup removes it later, so a callback may deregister itself while
 * Process is enumerating. All state is static and is shared by every caller.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class CommandProcessor {

  public delegate void CommandCallback(BaseClientCmd command, UnityEngine.Object parameter);

  /// <summary>
  /// One registration. IsValid false means it has been deregistered but Cleanup has not yet removed
  /// it from typeCallbacks.
  /// </summary>
  private class Entry {
    public Entry(Type type, CommandCallback callback, UnityEngine.Object parameter) {
      IsValid = true;
      Type = type;
      Callback = callback;
      Parameter = parameter;
    }
    public bool IsValid { get; private set; }
    public Type Type { get; private set; }
    public CommandCallback Callback { get; private set; }
    public UnityEngine.Object Parameter { get; private set; }
    public void Invalidate() {
      IsValid = false;
    }
    public void Revalidate() {
      IsValid = true;
    }
  }

  /// <summary>
  /// Keyed first by command type, then by delegate. Each delegate therefore has at most one entry
  /// per type, and that entry keeps the parameter it was first registered with.
  /// </summary>
  private static Dictionary<Type, Dictionary<CommandCallback, Entry>> typeCallbacks = new Dictionary<Type, Dictionary<CommandCallback, Entry>>();

  private static List<Entry> deregistered = new List<Entry>();

  /// <summary>
  /// Commands that arrived with no valid callback, kept per type in arrival order.
  /// ProcessBufferedCommands empties a type's list in one pass.
  /// </summary>
  private static Dictionary<Type, List<BaseClientCmd>> bufferedCommandsByType = new Dictionary<Type, List<BaseClientCmd>>();

  public static void Initialize() {
    ClearAllCallbacks();
  }

  /// <summary>
  /// If the delegate already has an entry with a different parameter, the call is ignored even when
  /// that entry is invalid. For example, registering A with p1, deregistering A, then registering A
  /// with p2 leaves A deregistered.
  /// </summary>
  public static void RegisterCallback(Type type, CommandCallback callback, UnityEngine.Object parameter = null) {
    if(callback == null) {
      return;
    }
    Dictionary<CommandCallback, Entry> entriesByCallback;
    if(typeCallbacks.ContainsKey(type)) {
      entriesByCallback = typeCallbacks[type];
    } else {
      entriesByCallback = new Dictionary<CommandCallback, Entry>(1);
      typeCallbacks.Add(type, entriesByCallback);
    }
    Entry entry;
    if(! entriesByCallback.ContainsKey(callback)) {
      entry = new Entry(type, callback, parameter);
      entriesByCallback.Add(callback, entry);
      // The new callback receives every buffered command of this type before this method returns.
      // The buffer is then cleared, so later callbacks never see those commands.
      ProcessBufferedCommands(type, callback, parameter);
    } else {
      entry = entriesByCallback[callback];
      if(entry.Parameter != parameter) {
        return;
      }
      if(! entry.IsValid) {
        // else the callback is still valid, nothing to do
        entry.Revalidate();
        deregistered.Remove(entry);
        ProcessBufferedCommands(type, callback, parameter);
      }
    }
  }

  public static void DeregisterCallback(Type type, CommandCallback callback) {
    if(callback == null) {
      return;
    }
    if(! typeCallbacks.ContainsKey(type)) {
      return;
    }
    Dictionary<CommandCallback, Entry> entriesByCallback = typeCallbacks[type];
    if(! entriesByCallback.ContainsKey(callback)) {
      return;
    }
    Entry entry = entriesByCallback[callback];
    entry.Invalidate();
    // defer the reaping of this entry to cleanup to avoid corrupting the collection being enumerated during a command callback
    deregistered.Add(entry);
  }

  /// <summary>
  /// Dispatches only to valid entries. For example, with one valid and one deregistered entry, only
  /// the valid one runs; with none valid, the command is buffered for the next registration.
  /// </summary>
  public static void Process(BaseClientCmd command) {
    Type type = command.GetType();
    if(! typeCallbacks.ContainsKey(type)) {
      BufferCommand(type, command);
      return;
    }
    Dictionary<CommandCallback, Entry>.ValueCollection entries = typeCallbacks[type].Values;
    if(entries.Count <= 0) {
      BufferCommand(type, command);
    } else {
      bool delivered = false;
      // a copy, since a callback may register another callback for this type
      foreach(Entry entry in new List<Entry>(entries)) {
        if(entry.IsValid) {
          entry.Callback(command, entry.Parameter);
          delivered = true;
        }
      }
      if(! delivered) {
        // only deregistered callbacks are left until cleanup
        BufferCommand(type, command);
      }
    }
  }

  /// <summary>
  /// Only entries still invalid are removed. A per-type dictionary emptied this way stays in
  /// typeCallbacks, and Process buffers for it because its count is zero.
  /// </summary>
  public static void Cleanup() {
    foreach(Entry entry in deregistered) {
      if(! entry.IsValid) {
        typeCallbacks[entry.Type].Remove(entry.Callback);
      }
    }
    deregistered.Clear();
  }

  /// <summary>
  /// Type keys and buffered commands are kept; only the callback entries are dropped.
  /// </summary>
  public static void ClearAllCallbacks() {
    Cleanup();
    foreach(Dictionary<CommandCallback, Entry> entriesByCallback in typeCallbacks.Values) {
      entriesByCallback.Clear();
    }
  }

  private static void BufferCommand(Type type, BaseClientCmd command) {
    List<BaseClientCmd> commands;
    if(bufferedCommandsByType.ContainsKey(type)) {
      commands = bufferedCommandsByType[type];
    } else {
      commands = new List<BaseClientCmd>(1);
      bufferedCommandsByType.Add(type, commands);
    }
    commands.Add(command);
  }

  private static void ProcessBufferedCommands(Type type, CommandCallback callback, UnityEngine.Object parameter) {
    if(! bufferedCommandsByType.ContainsKey(type)) {
      return;
    }
    List<BaseClientCmd> commands = bufferedCommandsByType[type];
    foreach(BaseClientCmd command in commands) {
      callback(command, parameter);
    }
    commands.Clear();
  }

}
