using Acr.UserDialogs;
using DevExpress.Maui.CollectionView;
using DevExpress.Maui.Core;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using encryptModel = Monitor_Mobile.MVVM.Models.encryptModel;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.Views;
[QueryProperty(nameof(listadoDeNodos), nameof(listadoDeNodos))]
[QueryProperty(nameof(listadoDeUsers), nameof(listadoDeUsers))]
[QueryProperty(nameof(tipoLista), nameof(tipoLista))]
[QueryProperty(nameof(PreviewPage), nameof(PreviewPage))]


public partial class NodeAndUsersView : ContentPage
{
	List<Node> listadoNodos;
	List<dGetLoginConfig> listadoUsers;
	string tipolista;
	string previewPage;
	Node nodoActual;
	dGetLoginConfig usuarioActual;
	configTableUserDB _configTableUserDB;
	configTableServerDB _readServerInformation;
	configTableUserCredentialDB _configTableUserCredentialDB;
	ApiService _apiService;

	//Prop Bindable
	public List<Node> listadoDeNodos
	{
		get => listadoNodos;
		set
		{
			if (Equals(listadoNodos, value))
				return;

			listadoNodos = value;
			OnPropertyChanged();
		}
	}
	public List<dGetLoginConfig> listadoDeUsers
	{
		get => listadoUsers;
		set
		{
			if (Equals(listadoUsers, value))
				return;

			listadoUsers = value;
			OnPropertyChanged();
		}
	}
	public string tipoLista
	{
		get => tipolista;
		set
		{
			if (Equals(tipolista, value))
				return;

			tipolista = value;
			OnPropertyChanged();
		}
	}
	public string PreviewPage
	{
		get => previewPage;
		set
		{
			if (Equals(previewPage, value))
				return;
			
			previewPage = value;
			OnPropertyChanged();
		}
	}
	public Node NodoActual
	{
		get => nodoActual;
		set
		{
			if (Equals(nodoActual, value))
				return;

			nodoActual = value;
			OnPropertyChanged();
		}
	}
	public dGetLoginConfig UsuarioActual
	{
		get => usuarioActual;
		set
		{
			if (Equals(usuarioActual, value))
				return;

			usuarioActual = value;
			OnPropertyChanged();
		}
	}
	public configTableUserDB configTableUserDB
	{
		get => _configTableUserDB;
		set
		{
			if (Equals(_configTableUserDB, value))
				return;
			
			_configTableUserDB = value;
			OnPropertyChanged();
		}
	}
	public configTableServerDB readServerInformation
	{
		get => _readServerInformation;
		set
		{
			if (Equals(_readServerInformation, value))
				return;
		   
			_readServerInformation = value;
			OnPropertyChanged();
		}
	}
	public configTableUserCredentialDB configTableUserCredentialDB
	{
		get => _configTableUserCredentialDB;
		set
		{
			if (Equals(_configTableUserCredentialDB, value))
				return;

			_configTableUserCredentialDB = value;
			OnPropertyChanged();
		}
	}
	public ApiService apiService
	{
		get => _apiService;
		set
		{
			if (Equals(_apiService, value))
				return;

			_apiService = value;
			OnPropertyChanged();
		}
	}
	public NodeAndUsersView()
	{
		try
		{

			InitializeComponent();
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
	protected override void OnAppearing()
	{
		try
		{
			// Reads the active user's uuid from preferences; if the key is absent the lookup gets
			// an empty string, and every later step of both lists dereferences UsuarioActual.
			string uuidUser = Preferences.Get("UserActive", string.Empty);
			configTableUserDB = new configTableUserDB();
			UsuarioActual = configTableUserDB.getByUuid(uuidUser);

			// tipoLista is compared against the literal values "Usuarios" and "Nodos"; any other
			// value leaves both collection views hidden, since the XAML starts them with
			// IsVisible="False".
			if (tipoLista == "Usuarios") //Valida si se debe cargar los usuarios
			{
				Title = getTranslation.getTag("T_ListadoDeUsuarios");
				cvUsuarios.ItemsSource = listadoDeUsers;
				cvUsuarios.IsVisible = true;

				//Encuentra el usuario actual para pintarlo seleccionado
				cvUsuarios.SelectedItem = listadoDeUsers.FirstOrDefault(usuario => usuario.uuidUser == UsuarioActual.uuidUser);
			}
			else if (tipoLista == "Nodos") //Valida si se debe cargar los nodos
			{
				Title = getTranslation.getTag("T_ListadoDeNodos");
				cvNodos.ItemsSource = listadoDeNodos;
				cvNodos.IsVisible = true;

				//Encuentra el nodo actual para pintarlo seleccionado
				NodoActual = listadoDeNodos.FirstOrDefault(nodo => nodo.domain == UsuarioActual.username.Split('@')[1]);
				cvNodos.SelectedItem = NodoActual;

			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
	private async void cvNodos_Tap(object sender, CollectionViewGestureEventArgs e)
	{
		try
		{
			//Valida que solo sean objetos del tipo nodo y a la ves no permite que seleccione un elemento que fue seleccionado
			if (e.Item is Node node && node.uuid != NodoActual.uuid)
			{
				UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

				//Carga la prop bindeable con la informacion del nuevo seleccionado
				NodoActual = node;

				//Crea las instancia necesarias
				readServerInformation = new configTableServerDB();
				apiService = new ApiService();
				configTableUserCredentialDB = new configTableUserCredentialDB();

				//Obtiene las credenciales (usuario y password que se ingreso en el login) y acomoda el usuario al formato correcto
				userCredentialTable_V2 credential = configTableUserCredentialDB.get();

				// The local part of the stored login name is kept and only the domain is swapped
				// for the tapped node's, so "ana@north" becomes "ana@south" while the stored
				// password is reused unchanged.
				string user = $"{credential.name.Split('@')[0]}@{node.domain}";
				//Loguea con los datos obtenidos
				await getDataLogin(user, credential.password);

				//Vuelve a seleccionar el nodo del usuario guardado, asi un login fallido no deja marcado el nodo tocado
				NodoActual = listadoDeNodos.FirstOrDefault(nodo => nodo.domain == UsuarioActual.username.Split('@')[1]);
				cvNodos.SelectedItem = NodoActual;
			}
		}
		catch(Exception ex)
		{
			UserDialogs.Instance.HideLoading();
			Console.WriteLine(ex.Message);
		}
	}
	private async void cvUsuarios_Tap(object sender, CollectionViewGestureEventArgs e)
	{
		try
		{
			//Valida que solo sean objetos del tipo usuario y a la ves no permite que seleccione un elemento que fue seleccionado
			if(e.Item is dGetLoginConfig usuario && usuario.uuidUser != UsuarioActual.uuidUser)
			{
				UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

				//Carga la prop bindeable con la informacion del nuevo seleccionado
				UsuarioActual = usuario;

				//Guarda el uuid del usuario actual que se esta visualizando
				var uuisUsuarioPreview = Preferences.Get("UserActive", string.Empty);

				//Guarda el uuid del usuario seleccionado como el usuario activo en las preferencias
				Preferences.Set("UserActive", usuario.uuidUser);

				//Crea las instancia necesarias
				readServerInformation = new configTableServerDB();
				apiService = new ApiService();
				configTableUserCredentialDB = new configTableUserCredentialDB();

				//Obtiene las credenciales (usuario y password que se ingreso en el login) del usuario seleccionado
				userCredentialTable_V2 credential = configTableUserCredentialDB.get();

				// When a preview page was passed in, choosing a user only changes the active user
				// and goes back; no login is attempted on this path.
				if(!string.IsNullOrEmpty(PreviewPage))
				{
					//Retorna a la vista anterior
					string url = $"..";
					await Shell.Current.GoToAsync(url, false);
					UserDialogs.Instance.HideLoading();
					return;
				}

				//Si existen las credenciales intenta logear al usuario con normalidad
				if(!string.IsNullOrEmpty(credential.password))
				{
					//Loguea con los datos obtenidos; si el login falla retorna al usuario anterior como usuario loggeado
					if (!await getDataLogin(credential.name, credential.password))
					{
						Preferences.Set("UserActive", uuisUsuarioPreview);
						UsuarioActual = configTableUserDB.getByUuid(uuisUsuarioPreview);
						cvUsuarios.SelectedItem = listadoDeUsers.FirstOrDefault(usuario => usuario.uuidUser == UsuarioActual.uuidUser);
					}
				}
				else
				{
					//Si no encuentra las credenciales le muestra un aviso para que ingrese las credenciales con el usuario seleccionado
					UserDialogs.Instance.HideLoading();
					bool confirmar = await DisplayAlert(getTranslation.getTag("t12"), getTranslation.getTag("T_NoHaIngresadoCredenciales"), getTranslation.getTag("t17"), getTranslation.getTag("t18"));
					if (confirmar)
					{
						//Retorna a la vista anterior
						string url = $"..";
						await Shell.Current.GoToAsync(url, false);

						//Redirecciona a la vista del login
						url = "//loginView";
						await Shell.Current.GoToAsync(url, false);
						return;
					}
					else
					{
						//Si no se desea ingresar las credenciales retorna al usuario anterios como usuario loggeado
						Preferences.Set("UserActive", uuisUsuarioPreview);

						//Vuelve a seleccionar el usuario anterior en la lista
						UsuarioActual = configTableUserDB.getByUuid(uuisUsuarioPreview);
						cvUsuarios.SelectedItem = listadoDeUsers.FirstOrDefault(usuario => usuario.uuidUser == UsuarioActual.uuidUser);
					}
				}
			}
		}
		catch (Exception ex)
		{
			UserDialogs.Instance.HideLoading();
			Console.WriteLine(ex.Message);
		}
	}
	/// <summary>
	/// Encrypts the password with the public key stored on the selected user record before any
	/// network call; the plain password never goes into the request built by loginApi.
	/// </summary>
	private async Task<bool> getDataLogin(string user, string password)
	{
		try
		{
			//Obtiene la url del servidor
			string serverUrl = readServerInformation.get("Security");

			//obtiene el uuid Bridge del DB local
			string uuidBridge = UsuarioActual.uuidBridge;
			string fingerPrintDeviceId = fingerPrintDeviceModel.getDeviceFingerprint();

			//Obtiene el token publico dependiendo del modulo 
			string publicKey = UsuarioActual.publicKey;

			//Encrigtar la contraseña que viene como parametro de entrada con el token publico. Si se debe encriptar para mandar al forma encriptada en la api
			string passwordEncrytp = encryptModel.EncryptPlus.EncryptText(password, publicKey);

			return await loginApi(serverUrl, user, uuidBridge, fingerPrintDeviceId, "Mobile", passwordEncrytp);

		}
		catch (Exception ex)
		{

			Console.WriteLine("No se pudo obtener toda la informacion para consumir el servicio " + ex.Message);
			UserDialogs.Instance.HideLoading();
			return false;
		}
	}
	/// <summary>
	/// Sends the first login step. The user record is read again from the active-user preference so
	/// the role screen can receive the state it had before this login. Every failure path hides the
	/// loading dialog, because the tap handlers show it before calling in here.
	/// </summary>
	private async Task<bool> loginApi(string server, string user, string bridge, string fingerPrint, string appName, string password)
	{
		try
		{
			configTableUserDB configTableUserDB = new configTableUserDB();
			dGetLoginConfig dataPreviewLogin = new dGetLoginConfig();
			//Toma la informacion del usuario actual previamente seleccionado
			dataPreviewLogin = configTableUserDB.getByUuid(Preferences.Get("UserActive", string.Empty));

			//Asigna los valores de entrada
			var request = new requestLogin
			{
				user = user,
				bridge = bridge,
				fingerPrintDeviceId = fingerPrint,
				appName = appName,
				password = password
			};

			//Setea la url completa para consumir el servicio
			var url = $"{server}/userInteraction.svc/login";

			//Espera la respuesta de la validacion de la api
			var response = await _apiService.Post<requestLogin>(url, request);

			if (!response.IsSuccess)
			{
				Console.WriteLine("No se puedo acceder a la api " + response.Message);
				UserDialogs.Instance.HideLoading();
				showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t21"), "Ok");
				return false;
			}
			else
			{
				//Deserializar el resultado
				var loginResponse = JsonConvert.DeserializeObject<eDatosResponseLogin>(response.Result);

				//Si no se obtuvo la información suficiente manda las alertas pertinentes
				if (!loginResponse.success)
				{
					UserDialogs.Instance.HideLoading();
					showAlert.Alert(getTranslation.getTag("t12"), loginResponse.message, "Ok");
					return false;
				}

				//Intenta acceder a las validaciones con el modulo que se selecciono
				var availableForMobile = loginResponse.organizationNode.moduleList
					.Where(m => m.uuid == configTableUserDB.getByUuid(Preferences.Get("UserActive", string.Empty)).uuidModule)
					.Select(m => m.mobile)
					.FirstOrDefault();

				//Se acede de una a las validaciones 
				if (availableForMobile)
				{
					// The token is stored globally before updateUserInfo runs, because that method
					// copies eUserInformation.uuidToken into the local user record.
					eUserInformation.uuidToken = loginResponse.token;
					await updateUserInfo(loginResponse, user);
					// The role branch reads the user's module, the one checked above; with more than
					// one role the user picks one on RoleUserView, otherwise the single role saved
					// by updateUserInfo is used for the tree login.
					var roleList = loginResponse.organizationNode.moduleList.First(m => m.uuid == UsuarioActual.uuidModule).roleList;
					if (roleList.Count > 1)
					{
						//Direccion a la vista para seleccionar rol 
						url = $"/RoleUserView";
						var navigationParameter = new Dictionary<string, object>
						{
							{"roleList", roleList},
							{ "PreviewPage", "Nodos" },
							{ "PreviewUuidUser", UsuarioActual.uuidUser },
							{ "dataPreviewLogin", dataPreviewLogin }
						};
						// The role screen takes over the rest of the login with these parameters;
						// the loading dialog is hidden only after navigation completes.
						await Shell.Current.GoToAsync(url, false, navigationParameter);
						UserDialogs.Instance.HideLoading();
					}
					else
					{
						//Realiza el login tree
						await loginTree(password, loginResponse.token, server);
					}
					return true;
				}
				else
				{
					UserDialogs.Instance.HideLoading();
					showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_AccesoDenegado"), "Ok");
				}
			}
		}
		catch (Exception ex)
		{
			UserDialogs.Instance.HideLoading();
			Console.WriteLine("No se pudo consumir el servicio loginApi " + ex.Message);
		}
		return false;
	}
	/// <summary>
	/// Writes the server's node, token, username and first role into the local user record, and the
	/// new username into the stored credential. This must run before loginTree, which builds its
	/// request from UsuarioActual. Failures here are only logged, so the login goes on with
	/// whatever fields were already set.
	/// </summary>
	private async Task updateUserInfo(eDatosResponseLogin eDatosResponseLogin, string user)
	{
		try
		{
			//Recarga la informacion en el DB local del usuario seleccionado
			UsuarioActual.nameNode = eDatosResponseLogin.organizationNode.name;
			// Only the first entry of the node uuid list is kept.
			UsuarioActual.uuidNode = eDatosResponseLogin.organizationNode.uuid[0];
			UsuarioActual.uuidToken = eUserInformation.uuidToken;
			UsuarioActual.username = user;
			UsuarioActual.uuidRole = eDatosResponseLogin.organizationNode.moduleList.First(m => m.uuid == UsuarioActual.uuidModule).roleList[0].uuid;
			configTableUserDB.put(UsuarioActual);
			configTableUserCredentialDB.putAfterChangeModule(user);
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
	/// <summary>
	/// Second login step. It sends the uuids now held on UsuarioActual instead of the parameters
	/// passed in, so the order after updateUserInfo matters.
	/// </summary>
	private async Task loginTree(string passwordEncrytp, string uuidToken, string server)
	{
		try
		{
			//Asigna los parametros que se mandaran al servicio
			var request = new JObject(
				new JProperty("bridge", UsuarioActual.uuidBridge),
				new JProperty("language", UsuarioActual.uuidLanguage),
				new JProperty("module", UsuarioActual.uuidModule),
				new JProperty("organizationNode", UsuarioActual.uuidNode),
				new JProperty("role", UsuarioActual.uuidRole),
				new JProperty("token", UsuarioActual.uuidToken),
				new JProperty("appName", "Mobile"));

			//Setea la url completa para consumir el servicio
			var url = $"{server}/userInteraction.svc/login/tree/mobile";

			//Espera la respuesta de la validacion de la api
			var response = await _apiService.Post(url, request);

			if (!response.IsSuccess)
			{
				UserDialogs.Instance.HideLoading();
				showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
			}
			else
			{
				//Deserializar el resultado
				var loginTreeResponse = JsonConvert.DeserializeObject<ResponseLoginTree>(response.Result);

				//Si no se obtuvo la información suficiente manda las alertas pertinentes
				if (!loginTreeResponse.success)
				{
					UserDialogs.Instance.HideLoading();
					showAlert.Alert(getTranslation.getTag("t12"), loginTreeResponse.message, "Ok");
				}
				else
				{
					//Recarga la casi toda la infromacion del usuario seleccionado
					dGetLoginConfig usuarioRecargado = configTableUserDB.getByUuid(Preferences.Get("UserActive", string.Empty));

					//Setea el uuid del usuario
					eUserInformation.uuidUser = loginTreeResponse.uuidUser;
					
					//Retorna a la vista anterior
					url = $"..";
					await Shell.Current.GoToAsync(url);

					//Redirecciona a la vista de la home como nueva vista
					url = "//validateConfigUserView";
					await Shell.Current.GoToAsync(url,false);

					UserDialogs.Instance.HideLoading();
				}
			}
		}
		catch (Exception ex)
		{
			UserDialogs.Instance.HideLoading();
			Console.WriteLine("No se pudo finaliza el loginTree " + ex.Message);
		}
	}
	private void ContentPage_Loaded(object sender, EventArgs e)
	{
	}
}
