// RootPro CAD の代わり（スタブ）：コマンドとそのパラメータ
using System;
using System.Collections.Generic;
using System.Linq;

namespace RootPro.RootProCAD.Command {
	/// <summary>
	/// パラメータ項目の種類
	/// </summary>
	public enum ParameterItemType {
		Shape
	}

	/// <summary>
	/// 入力できる図形の種類
	/// </summary>
	[Flags]
	public enum ShapeTypeFilters {
		Line = 1,
		Polyline = 2
	}

	/// <summary>
	/// コマンドが開始された時のイベントの引数
	/// </summary>
	public class CommandBeginEventArgs : EventArgs {
	}

	/// <summary>
	/// パラメータが変更された時のイベントの引数
	/// </summary>
	public class CommandParameterChangedEventArgs : EventArgs {
	}

	/// <summary>
	/// パラメータ項目
	/// </summary>
	public class ParameterItem {
		internal Command command;
		public int ID { get; internal set; }
	}

	/// <summary>
	/// 入力された図形
	/// </summary>
	public class PickedShape {
		public Shape Shape { get; internal set; }
	}

	/// <summary>
	/// 図形を入力するパラメータ項目
	/// </summary>
	public class ShapeParameterItem : ParameterItem {
		public ShapeTypeFilters ShapeTypeFilter { get; set; }
		public string Description { get; set; }
		public PickedShape Shape { get; private set; }
		public bool IsEmpty {
			get { return Shape == null; }
		}

		/// <summary>
		/// 図形を入力する（null なら未入力に戻す）
		/// </summary>
		internal void SetShape(Shape shape) {
			Shape = (shape == null) ? null : new PickedShape { Shape = shape };
			command.OnParameterChanged();
		}

		public void SetEmpty() {
			SetShape(null);
		}
	}

	/// <summary>
	/// パラメータグループ
	/// </summary>
	public class ParameterGroup {
		public ParameterItem CurrentItem { get; internal set; }
	}

	/// <summary>
	/// コマンドのパラメータグループの一覧
	/// </summary>
	public class ParameterGroupCollection : List<ParameterGroup> {
		private Command command;
		internal ParameterGroupCollection(Command command) {
			this.command = command;
		}

		public ParameterGroup Add(ParameterItemType type, int id, string name) {
			ParameterGroup group = new ParameterGroup { CurrentItem = new ShapeParameterItem { command = command, ID = id } };
			Add(group);
			return group;
		}
	}

	/// <summary>
	/// コマンド
	/// </summary>
	public class Command {
		public ParameterGroupCollection ParameterGroups { get; }
		public event EventHandler<CommandBeginEventArgs> Begin;
		public event EventHandler End;
		public event EventHandler<CommandParameterChangedEventArgs> ParameterChanged;

		public Command() {
			ParameterGroups = new ParameterGroupCollection(this);
		}

		public ParameterItem GetParameterItemByID(int id) {
			return ParameterGroups.Select(group => group.CurrentItem).FirstOrDefault(item => item.ID == id);
		}

		internal void OnBegin() {
			Begin?.Invoke(this, new CommandBeginEventArgs());
		}

		internal void OnEnd() {
			End?.Invoke(this, EventArgs.Empty);
		}

		internal void OnParameterChanged() {
			ParameterChanged?.Invoke(this, new CommandParameterChangedEventArgs());
		}
	}

	/// <summary>
	/// コマンドとマクロコマンドの登録と実行
	/// </summary>
	public class CommandManager {
		public Dictionary<string, Action> MacroCommands { get; } = new Dictionary<string, Action>();
		public Dictionary<string, Command> Commands { get; } = new Dictionary<string, Command>();
		public Command RunningCommand { get; private set; }

		public void AddMacroCommand(string name, string displayName, Action macroCommand) {
			MacroCommands.Add(name, macroCommand);
		}

		public void RemoveMacroCommand(Action macroCommand) {
			MacroCommands.Remove(MacroCommands.First(pair => pair.Value == macroCommand).Key);
		}

		public Command AddCommand(string name, string displayName) {
			Command command = new Command();
			Commands.Add(name, command);
			return command;
		}

		public void RemoveCommand(string name) {
			Commands.Remove(name);
		}

		/// <summary>
		/// 実行中のコマンドを終了し、名前のコマンドを開始する
		/// </summary>
		public void ExecuteCommand(string name) {
			EndCommand();
			RunningCommand = Commands[name];
			RunningCommand.OnBegin();
		}

		/// <summary>
		/// 実行中のコマンドの図形パラメータに図形を入力する
		/// </summary>
		public void PickShape(Shape shape) {
			((ShapeParameterItem)RunningCommand.ParameterGroups[0].CurrentItem).SetShape(shape);
		}

		/// <summary>
		/// 実行中のコマンドを終了する
		/// </summary>
		public void EndCommand() {
			Command command = RunningCommand;
			RunningCommand = null;
			command?.OnEnd();
		}
	}
}
