// The login panel's page: fills the form from GetDefaultLoginValue, sends Login and Close, and
// shows the result the panel sends back with its loginProcessEnded event (an error text or null).
function call(kind, method, args) {
  return fetch(kind + "/" + method, { method: "POST", body: args }).then(function (response) { return response.text(); });
}

function waitForEvent(name) {
  return fetch("events").then(function (response) { return response.json(); }).then(function (events) {
    var found = events.filter(function (e) { return e.name === name; })[0];
    return found ? found.argument : new Promise(function (resolve) { setTimeout(resolve, 500); }).then(function () { return waitForEvent(name); });
  });
}

var fields = ["serverUrl", "username", "password"];

call("read", "GetDefaultLoginValue", "").then(function (text) {
  var login = JSON.parse(text);
  fields.forEach(function (field) { document.getElementById(field).value = login[field] || ""; });
  document.getElementById("savePassword").checked = login.savePassword;
});

document.getElementById("login").onsubmit = function (event) {
  event.preventDefault();
  var login = { savePassword: document.getElementById("savePassword").checked };
  fields.forEach(function (field) { login[field] = document.getElementById(field).value; });
  document.getElementById("status").textContent = "Logging in...";
  call("modify", "Login", JSON.stringify(login)).then(function () { return waitForEvent("loginProcessEnded"); }).then(function (error) {
    document.getElementById("status").textContent = error || "Logged in as " + login.username;
  });
};

document.getElementById("close").onclick = function () {
  call("modify", "Close", "");
};
