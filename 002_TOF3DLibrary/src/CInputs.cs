namespace TOF3DLibrary {
}
